/*
 * Holds one EULA approval record as string fields. It can be copied field by field into a new
 * instance, or turned into a JObject whose keys match the property names. The three constants give
 * "1", "0" and "-1" as string codes.
 */
using Newtonsoft.Json.Linq;
namespace FendaTia.JSONElements
{
    public class JSONEULAApprovalStatus : JSONElement
    {
        public const string APPLIED = "1";
        public const string NO_PREFERENCE = "0";
        public const string REFUSED = "-1";

        public string USERNAME { get; set; }
        public string STM_ID { get; set; }
        public string product_code { get; set; }
        public string Date { get; set; }
        public string is_applyed { get; set; }
        public static JSONEULAApprovalStatus CopyFrom(JSONEULAApprovalStatus e)
        {
            return new JSONEULAApprovalStatus()
            {
                USERNAME = e.USERNAME,
                STM_ID = e.STM_ID,
                product_code = e.product_code,
                Date = e.Date,
                is_applyed = e.is_applyed
            };
        }
        /// <summary>
        /// Keys are written in the same spelling as the properties, including USERNAME, STM_ID and
        /// is_applyed.
        /// </summary>
        public JObject toJObject()
        {
            return new JObject
            {
                { "USERNAME", this.USERNAME },
                { "STM_ID", this.STM_ID},
                { "product_code", this.product_code},
                { "Date", this.Date},
                { "is_applyed", this.is_applyed}
            };
        }
    }
}
