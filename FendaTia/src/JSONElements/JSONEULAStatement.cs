/*
 * Holds one statement as received from the server: its identifiers, its mandatory and validity
 * flags stored as "1"/"0" strings, and a title, content and URL per language. CopyFrom builds a
 * duplicate field by field. toDictionary turns the statement back into name/value pairs keyed by
 * the server field names. Both methods list the properties by hand, so a new property has to be
 * added to each of them.
 */
using System.Collections.Generic;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// One consent statement, with a title, content and link in each of seven languages.
    /// </summary>
    public class JSONEULAStatement : JSONElement
    {
        /// <summary>
        /// Values of Mandatory; the flag is compared as a string, not parsed into a bool.
        /// </summary>
        public const string MANDATORY = "1";
        public const string NOT_MANDATORY = "0";
        /// <summary>
        /// Values of Valid, compared as strings in the same way.
        /// </summary>
        public const string VALID = "1";
        public const string NOT_VALID = "0";

        public string Description { get; set; }
        public string product_code { get; set; }
        public string STM_ID { get; set; }
        public string STM_TYPE { get; set; }
        public string Mandatory { get; set; }
        public string Valid { get; set; }
        /// <summary>
        /// Kept as the raw string from the server; nothing in this class parses it.
        /// </summary>
        public string Exp_Data { get; set; }
        public string STM_TITLE_IT { get; set; }
        public string STM_URL_IT { get; set; }
        public string STM_CONTENT_IT { get; set; }
        public string STM_TITLE_EN { get; set; }
        public string STM_CONTENT_EN { get; set; }
        public string STM_URL_EN { get; set; }
        public string STM_TITLE_FR { get; set; }
        public string STM_CONTENT_FR { get; set; }
        public string STM_URL_FR { get; set; }
        public string STM_TITLE_ES { get; set; }
        public string STM_CONTENT_ES { get; set; }
        public string STM_URL_ES { get; set; }
        public string STM_TITLE_DE { get; set; }
        public string STM_CONTENT_DE { get; set; }
        public string STM_URL_DE { get; set; }
        public string STM_TITLE_PT { get; set; }
        public string STM_CONTENT_PT { get; set; }
        public string STM_URL_PT { get; set; }
        public string STM_TITLE_NL { get; set; }
        public string STM_CONTENT_NL { get; set; }
        public string STM_URL_NL { get; set; }
        public string STM_TITLE_RU { get; set; }
        public string STM_CONTENT_RU { get; set; }
        public string STM_URL_RU { get; set; }
        public string ISSUE_DATE { get; set; }

        /// <summary>
        /// Copies every field into a new instance. All fields are strings, so changing the copy
        /// never affects the source.
        /// </summary>
        public static JSONEULAStatement CopyFrom(JSONEULAStatement e)
        {
            // e must not be null, or the first property read throws. A property left out of this
            // list stays null in the copy.
            var l = new JSONEULAStatement();
            l.product_code = e.product_code;
            l.STM_ID = e.STM_ID;
            l.Mandatory = e.Mandatory;
            l.Valid = e.Valid;
            l.Exp_Data = e.Exp_Data;
            l.STM_TYPE = e.STM_TYPE;
            l.Description = e.Description;
            l.ISSUE_DATE = e.ISSUE_DATE;
            l.STM_TITLE_IT = e.STM_TITLE_IT;
            l.STM_CONTENT_IT = e.STM_CONTENT_IT;
            l.STM_URL_IT = e.STM_URL_IT;
            l.STM_CONTENT_EN = e.STM_CONTENT_EN;
            l.STM_TITLE_EN = e.STM_TITLE_EN;
            l.STM_URL_EN = e.STM_URL_EN;
            l.STM_CONTENT_FR = e.STM_CONTENT_FR;
            l.STM_TITLE_FR = e.STM_TITLE_FR;
            l.STM_URL_FR = e.STM_URL_FR;
            l.STM_CONTENT_ES = e.STM_CONTENT_ES;
            l.STM_TITLE_ES = e.STM_TITLE_ES;
            l.STM_URL_ES = e.STM_URL_ES;
            l.STM_CONTENT_DE = e.STM_CONTENT_DE;
            l.STM_TITLE_DE = e.STM_TITLE_DE;
            l.STM_URL_DE = e.STM_URL_DE;
            l.STM_CONTENT_PT = e.STM_CONTENT_PT;
            l.STM_TITLE_PT = e.STM_TITLE_PT;
            l.STM_URL_PT = e.STM_URL_PT;
            l.STM_CONTENT_NL = e.STM_CONTENT_NL;
            l.STM_TITLE_NL = e.STM_TITLE_NL;
            l.STM_URL_NL = e.STM_URL_NL;
            l.STM_CONTENT_RU = e.STM_CONTENT_RU;
            l.STM_TITLE_RU = e.STM_TITLE_RU;
            l.STM_URL_RU = e.STM_URL_RU;
            return l;
        }

        /// <summary>
        /// The keys are the server field names. A new property needs a matching entry here or it is
        /// left out. A duplicate key would throw when the dictionary is built.
        /// </summary>
        public Dictionary<string, string> toDictionary()
        {
            // Null values are kept under their key rather than dropped. For example, a statement
            // with only STM_ID set yields all 32 entries, 31 of them null.
            return new Dictionary<string, string>() {
                {"product_code", this.product_code },
                {"STM_ID", STM_ID },
                {"Mandatory",Mandatory },
                {"Valid",Valid },
                {"Exp_Data",Exp_Data },
                {"STM_TYPE",STM_TYPE },
                {"STM_TITLE_IT",STM_TITLE_IT },
                {"STM_CONTENT_IT",STM_CONTENT_IT },
                {"STM_URL_IT",STM_URL_IT },
                {"STM_TITLE_EN", STM_TITLE_EN },
                {"STM_CONTENT_EN",STM_CONTENT_EN },
                {"STM_URL_EN",STM_URL_EN },
                {"STM_TITLE_FR",STM_TITLE_FR },
                {"STM_CONTENT_FR",STM_CONTENT_FR },
                {"STM_URL_FR",STM_URL_FR },
                {"" + "STM_TITLE_ES",STM_TITLE_ES },
                {"" + "STM_CONTENT_ES",STM_CONTENT_ES },
                {"" + "STM_URL_ES",STM_URL_ES },
                {"" + "STM_TITLE_DE",STM_TITLE_DE },
                {"STM_CONTENT_DE",STM_CONTENT_DE },
                {"STM_URL_DE",STM_URL_DE },
                {"STM_TITLE_PT",STM_TITLE_PT },
                {"STM_CONTENT_PT",STM_CONTENT_PT },
                {"STM_URL_PT" ,STM_URL_PT },
                {"STM_TITLE_NL" ,STM_TITLE_NL },
                {"STM_CONTENT_NL",STM_CONTENT_NL },
                {"STM_URL_NL",STM_URL_NL },
                {"STM_TITLE_RU",STM_TITLE_RU },
                {"STM_CONTENT_RU" ,STM_CONTENT_RU },
                {"STM_URL_RU",STM_URL_RU },
                {"ISSUE_DATE",ISSUE_DATE },
                {"Description" ,Description }

            };
        }
    }
}
