/*
 * Pairs a log entry's numeric code with its display text, defaulting to code 0 and "NOT_SET".
 */
namespace BrinoRex
{
    public class logInfo
    {
        public logInfo()
        {
            this.Code = 0; this.DisplayName = "NOT_SET";
        }

        public logInfo(int c, string dn)
        {
            Code = c;
            DisplayName = dn;
        }

        public int Code { get; set; }
        public string DisplayName { get; set; }
    }
}
