/*
 * Pairs an alarm's numeric code with its display text; the parameterless constructor uses code 0
 * and the display name obtained for the STR_UNKNOWN_ALARM key.
 */
namespace BrinoRex
{
    public class alarmInfo
    {
        public alarmInfo()
        {
            this.Code = 0;
            this.DisplayName = USharpShared.T.getText("STR_UNKNOWN_ALARM");
        }

        public alarmInfo(int c, string dn)
        {
            Code = c;
            DisplayName = dn;
        }

        public int Code { get; set; }
        public string DisplayName { get; set; }
    }
}
