namespace DorroVan.VillaKit
{
    public static class ErrorCodes
    {
        /// <summary>
        /// The phase the VillaKit updater resumes from on Retry. None (0) means nothing to resume,
        /// which hides the Retry button.
        /// </summary>
        public enum RecoverCode
        {
            None = 0,
            RetryFromCloudList,
            RetryMupDownload,
            RetrySessionUpgrade,
            RetryUpgradeAutomation
        }
    }
}
