using System.Collections.Generic;
using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Asks for the e-mail of the installer who is to take over the site and starts the handoff.
    /// The owner of the site may hand over the ownership too; the site configuration blobs, when
    /// given, go with it.
    /// </summary>
    public class FormTransferInstaller : FormTransferBase
    {
        private List<string> mBlobs;

        public FormTransferInstaller(string username, string uid, bool installerHasSite, bool ownerHasSite, List<string> blobs)
            : base(T.getText("STR_TRANSFER_SITE_TO_OTHER_INSTALLER"),
                   T.getText(installerHasSite ? "STR_TRANSFER_INSTALLER_INFO" : "STR_ASSIGN_INSTALLER_INFO", new string[] { uid }), true)
        {
            mBlobs = blobs;
            chkOption.Text = T.getText("STR_TRANSFER_OWNERSHIP_TOO");
            chkOption.Visible = ownerHasSite;
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            return share.TransferInstaller(txtEmail.Text.Trim(), chkOption.Visible && chkOption.Checked, mBlobs);
        }
    }
}
