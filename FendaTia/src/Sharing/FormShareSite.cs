using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Asks for the e-mail of the account that is to own the site, then starts the site transfer.
    /// The site stays with its owner until the other account accepts.
    /// </summary>
    public class FormShareSite : FormTransferBase
    {
        public FormShareSite(TransferLib.egetFormType formType, string username, string uid)
            : base(T.getText(formType == TransferLib.egetFormType.eShareSite ? "STR_TRANSFER_SITE_TO_ADMIN" : "STR_TRANSFER_SITE"),
                   T.getText("STR_TRANSFER_SITE_INFO", new string[] { uid, username }), true)
        {
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            return share.TransferSite(txtEmail.Text.Trim());
        }
    }
}
