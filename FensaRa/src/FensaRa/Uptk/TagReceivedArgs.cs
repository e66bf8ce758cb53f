/*
 * Wraps one DATAFORREADTAGS value as System.EventArgs event data; only the constructor sets Data,
 * whose setter is private.
 */
namespace FensaRa.Uptk
{
    public class TagReceivedArgs : System.EventArgs
    {
        public UPTK_Extension.UPTK_Extension_Wrapper.DATAFORREADTAGS Data { get;private set; }

        public TagReceivedArgs(UPTK_Extension.UPTK_Extension_Wrapper.DATAFORREADTAGS data)
        {
            this.Data = data;
        }
    }
}
