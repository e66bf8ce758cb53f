/*
 * Carries a technical contact's details as a flat set of nullable string properties. With a
 * default resolver, each property name is used verbatim as its JSON key, so renaming a property
 * changes the wire format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// Every member here is a string, including VAT, zip_code and the phone numbers. No value is
    /// parsed or checked when deserialized.
    /// </summary>
    public class JSONTechnicalContact : JSONElement
    {
        public string ct_id {
            get;
            set;
        }
        public string userId {
            get;
            set;
        } 
        public string name {
            get;
            set;
        } 
        public string surname {
            get;
            set;
        } 
        public string business_name {
            get;
            set;
        }
        public string VAT {
            get;
            set;
        }
        public string country {
            get;
            set;
        } 
        public string language {
            get;
            set;
        } 
        public string email {
            get;
            set;
        } 
        public string city {
            get;
            set;
        } 
        public string province {
            get;
            set;
        } 
        public string zip_code {
            get;
            set;
        } 
        public string address {
            get;
            set;
        } 
        public string phone_number {
            get;
            set;
        } 
        public string mobile {
            get;
            set;
        }
        public string status {
            get;
            set;
        } 
    }
}
