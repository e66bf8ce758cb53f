/*
 * Gives FormTransferBase the title and text for cancelling an installer transfer, with uid
 * inserted into the text. Its DoTransfer asks the share service to cancel the transfer of the
 * stored site ID.
 */
using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Confirms and cancels the pending installer handoff of the site.
    /// </summary>
    public class FormCancelTransferInstaller : FormTransferBase
    {
        private int mSiteID;

        public FormCancelTransferInstaller(string uid, int siteId)
            : base(T.getText("STR_CANCEL_INSTALLER_TRANSFER"), T.getText("STR_CANCEL_INSTALLER_TRANSFER_INFO", new string[] { uid }), false)
        {
            mSiteID = siteId;
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            // The cloud task is returned as it is, without being awaited here.
            return share.CancelInstallerTransfer(mSiteID);
        }
    }
}
