/*
 * Holds an administrator account record mapped to and from JSON with Newtonsoft, plus a list of
 * per-STM flags. It also provides a shared resolver set up to exclude the userpass attribute, role
 * checks on the professional category strings and a multi-line text dump. No method changes state;
 * each only reads the string properties as they were set.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// Carries one STM entry of the account; all three values stay strings, so flags are compared
    /// as text rather than parsed.
    /// </summary>
    public class StmApplied
    {
        public string STM_ID { get; set; }
        public string is_applyed { get; set; }
        public string Mandatory { get; set; }
    }
    public class JSONAdministrator : JSONElement
    {
        /// <summary>
        /// Static, so one configured instance is shared by all callers; it pairs the Exclude action
        /// with the single attribute name userpass.
        /// </summary>
        [JsonIgnore]
        public static JSONContractResolver AdministratorGetProfileResolver = new JSONContractResolver()
        {
            action = JSONContractResolver.Action.Exclude,
            attributeNames = new String[] { "userpass" }
        };

        /// <summary>
        /// True only when both checks hold: prof_category equals "installer" and
        /// prof_category_validated is exactly "1". A flag of "true" yields false.
        /// </summary>
        public bool isVerifiedInstaller()
        {
            return this.isInstaller() && this.prof_category_validated == "1";
        }

        internal bool isInstaller()
        {
            // String == is ordinal and accepts null, so "Installer" or a null category both return
            // false without throwing.
            return this.prof_category == "installer";
        }

        public string userid { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string username { get; set; }
        public string country { get; set; }
        public string language { get; set; }
        public string phoneNumber { get; set; }
        public string address { get; set; }
        public string userpass { get; set; }
        public string email { get; set; }
        public string prof_category { get; set; }
        public string zip_code { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string cellphone { get; set; }
        public string auth_sms { get; set; }
        public string auth_email { get; set; }
        public string auth_pers { get; set; }
        public string origin { get; set; }
        public string src_app { get; set; }
        public string prof_category_validated { get; set; }
        public string fiscalCode { get; set; }
        public string business_name { get; set; }
        public List<StmApplied> stm_list { get; set; }

        /// <summary>
        /// Writes one labelled line per scalar property, and a null value leaves empty text after
        /// its label. The userpass property and each entry's Mandatory value are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"User ID: {userid}");
            sb.AppendLine($"Name: {name}");
            sb.AppendLine($"Surname: {surname}");
            sb.AppendLine($"Username: {username}");
            sb.AppendLine($"Country: {country}");
            sb.AppendLine($"Language: {language}");
            sb.AppendLine($"Phone Number: {phoneNumber}");
            sb.AppendLine($"Address: {address}");
            sb.AppendLine($"Email: {email}");
            sb.AppendLine($"Professional Category: {prof_category}");
            sb.AppendLine($"ZIP Code: {zip_code}");
            sb.AppendLine($"City: {city}");
            sb.AppendLine($"Province: {province}");
            sb.AppendLine($"Cellphone: {cellphone}");
            sb.AppendLine($"Auth SMS: {auth_sms}");
            sb.AppendLine($"Auth Email: {auth_email}");
            sb.AppendLine($"Auth Personal: {auth_pers}");
            sb.AppendLine($"Origin: {origin}");
            sb.AppendLine($"Source App: {src_app}");
            sb.AppendLine($"Category Validated: {prof_category_validated}");
            sb.AppendLine($"Fiscal Code: {fiscalCode}");
            sb.AppendLine($"Business Name: {business_name}");

            // A null list and an empty list both produce the single line "STM List: None".
            if (stm_list != null && stm_list.Count > 0)
            {
                sb.AppendLine("STM List:");
                foreach (var stm in stm_list)
                {
                    sb.AppendLine($"  STM_ID: {stm.STM_ID}, Is Applied: {stm.is_applyed}");
                }
            }
            else
            {
                sb.AppendLine("STM List: None");
            }

            return sb.ToString();
        }
    }
}
