using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Confirms and sends the request to become the installer of the site; the site owner grants it.
    /// </summary>
    public class FormRequestInstallerStatus : FormTransferBase
    {
        private int mSiteID;

        public FormRequestInstallerStatus(int siteId, string uid)
            : base(T.getText("STR_REQUEST_SITE_INSTALLER_STATUS_TO_BM"), T.getText("STR_REQUEST_SITE_INSTALLER_STATUS_INFO", new string[] { uid }), false)
        {
            mSiteID = siteId;
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            return share.MakeMeInstaller(mSiteID);
        }
    }
}
