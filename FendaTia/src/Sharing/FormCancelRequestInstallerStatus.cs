using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Confirms and withdraws this user's pending request to become the installer of the site.
    /// </summary>
    public class FormCancelRequestInstallerStatus : FormTransferBase
    {
        private int mSiteID;

        public FormCancelRequestInstallerStatus(string uid, int siteId)
            : base(T.getText("STR_CANCEL_INSTALLER_REQUEST"), T.getText("STR_CANCEL_INSTALLER_REQUEST_INFO", new string[] { uid }), false)
        {
            mSiteID = siteId;
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            return share.CancelMakeMeInstaller(mSiteID);
        }
    }
}
