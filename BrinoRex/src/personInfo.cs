/*
 * Holds a person's id, names, topologic and apartment details, and builds a display name from the
 * last name, first name and apartment name.
 */
using System;

namespace BrinoRex
{
    public class personInfo
    {
        public personInfo()
        {
            // Every string starts empty, so DisplayName of a default instance is "".
            AptName = AptCallingCode = Topologic = LastName = FirstName = Id = "";
        }

        public personInfo(string i, string f, string l, string t, string n, string acc = "")
        {
            this.Id = i;
            this.FirstName = f;
            this.LastName = l;
            this.Topologic = t;
            this.AptName = n;
            this.AptCallingCode = acc;
        }

        public string Id { get; set; }
        public string FirstName { get; set; } 
        public string LastName { get; set; } 
        /// <summary>
        /// FirstName must be non-null because only its length is checked, whereas a null AptName is
        /// tolerated; for example LastName "Doe", FirstName "Jan" and AptName "4B" give "Doe Jan
        /// (4B)", and an empty FirstName gives "Doe (4B)".
        /// </summary>
        public string DisplayName
        {
            get
            {
                String ret = this.LastName;
                if (FirstName.Length > 0)
                {
                    ret = ret + " " + FirstName;
                }

                if (AptName != null && AptName.Length > 0)
                {
                    ret = ret + " (" + AptName + ")";
                }
                return ret;
            }
        }
        public string Topologic { get; set; }
        public string AptName { get; set; }
        public string AptCallingCode { get; set; }

    }
}
