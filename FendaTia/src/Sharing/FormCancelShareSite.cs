using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.Sharing
{
    /// <summary>
    /// Confirms and cancels the pending transfer of the site; the site stays with its owner.
    /// </summary>
    public class FormCancelShareSite : FormTransferBase
    {
        private int mSiteID;

        public FormCancelShareSite(string uid, int siteId)
            : base(T.getText("STR_CANCEL_SITE_TRANSFER"), T.getText("STR_CANCEL_SITE_TRANSFER_INFO", new string[] { uid }), false)
        {
            mSiteID = siteId;
        }

        protected override Task<TransferResult> DoTransfer(BelbedexCloudShare share)
        {
            return share.CancelSiteTransfer(mSiteID);
        }
    }
}
