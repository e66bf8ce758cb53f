/*
 * Describes a user linked to a site together with pending edits made to it. Public fields and
 * userId are serialized. The JsonIgnore fields hold unsaved changes that resetUserStatus realigns
 * with the stored enabled and relation_type values.
 */
using Newtonsoft.Json;
using System;

namespace FendaTia.JSONElements
{
    public class JSONUser : JSONElement
    {
        public static string OWNER = "owner";
        public static string SLAVE = "slave";

        public string userId { get; set; }

        public string address;
        public string cellphone;
        public string city;
        public string email;
        public int enabled;
        public string fiscalCode;
        public string phoneNumber;
        public string province;
        public string relation_name;
        public string relation_type;
        public int sharing_permissions;
        public string surname;
        public string name;
        public string zip_code;
        
        [JsonIgnore] public int ToBeEnabled=1;
        [JsonIgnore] public bool TobeDeleted;
        [JsonIgnore] public bool ToBeOwner;
        /// <summary>
        /// The getter reads relation_type case-insensitively, so "OWNER" and "owner" both count as
        /// owner.
        /// </summary>
        [JsonIgnore]
        public bool Owner {
            get {
                if(relation_type == null) {
                    return false;
                }
                return relation_type.Equals(OWNER, StringComparison.OrdinalIgnoreCase);
            }
            set {
                relation_type = value ? relation_type = OWNER : relation_type = "SLAVE";
            }
        }
        public void resetUserStatus() {
            TobeDeleted = false;
            // Copies the stored enabled value into ToBeEnabled, discarding any pending change.
            ToBeEnabled = enabled;
            ToBeOwner = Owner;
        } 
        public bool isOwner() {
            if (relation_type == null) {
                return false;
            }
            return relation_type.Equals(OWNER, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares users by "surname name email", leaving out null parts and their spaces, using
        /// culture-sensitive string comparison. For example, surname "Rossi", a null name and email
        /// "a@x" give "Rossi a@x". It matches Comparison&lt;JSONUser&gt;, so it can be passed to
        /// List.Sort.
        /// </summary>
        public static int UserSorter(JSONUser u1, JSONUser u2) {
            int sort = ((u1.surname == null ? "" : u1.surname) + (u1.name == null ? "" : " " + u1.name) + (u1.email==null?"":" " + u1.email))
                                .CompareTo((u2.surname == null ? "" : u2.surname)+ (u2.name == null ? "" : " " + u2.name) + (u2.email == null ? "" : " " + u2.email));
            return sort;
        }
    }
}
