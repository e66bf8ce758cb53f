/*
 * Describes a door or gate by its MAC, type string, device type, name, code, secrecy flag and
 * display name, with defaults supplied by the parameterless constructor.
 */
using System;

namespace BrinoRex
{
    public class doorInfo
    {
        /// <summary>
        /// Type is a plain string, so these constants are what the default constructor uses and
        /// offer for comparison, but any value can be assigned.
        /// </summary>
        public const string TypeDoor = "door";
        public const string TypeGate = "gate";

        public doorInfo()
        {
            // DisplayName is not assigned here and so stays null, while Name, Code and Mac start
            // empty.
            this.Name = this.Code = Mac = "";
            this.Type = TypeDoor;
            this.DeviceType = 28;
            this.IsSecret = true;
        }

        /// <summary>
        /// Arguments arrive in the order MAC, type, name, code, device type, secrecy, display name,
        /// which differs from the property order; nothing checks the type against the constants.
        /// </summary>
        public doorInfo(string m, string t, string n, string cod, int dt, bool sec, string mdn)
        {
            DeviceType = dt;
            this.Mac = m;
            this.Name = n;
            this.Type = t;
            this.Code = cod;
            this.IsSecret = sec;
            this.DisplayName = mdn;
        }

        public string Mac
        {
            get; set;
        }

        public string Type
        {
            get; set;
        }

        public int DeviceType
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public string Code { get; set; }
        public bool IsSecret { get; set; }
        public string DisplayName { get; set; }
    }
}
