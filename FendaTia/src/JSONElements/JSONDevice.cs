/*
 * Data shapes for devices and the controls listed on them, with helpers over the device's status
 * and channels. The status is held as a string in device_status, and getStatus, setStatus,
 * getStatusAsString and build1083Device convert between that string and EDeviceStatus through the
 * DeviceStatuses table. The channel helpers filter or test the channels list. parentSite and
 * parentStair are skipped by JSON serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace FendaTia.JSONElements
{
    public class JSONDeviceControl
    {
        public string id { get; set; }
    }
    /// <summary>
    /// This class is a serialization/deserialization DTO which represents
    /// a IPV Device TWIN Set. This is used to allow HTTP Restful APIs.
    /// </summary>
    public class JSONDevice : JSONElement
    {
        public enum EDeviceStatus
        {
            Maintenance,
            Working,
            Factory,
            InvalidStatus
        }

        /// <summary>
        /// getStatusAsString, setStatus and build1083Device turn an enum value into text by taking
        /// the key at the enum's integer position, so the entries must stay in the same order as
        /// EDeviceStatus is declared.
        /// </summary>
        public static Dictionary<string, EDeviceStatus> DeviceStatuses = new Dictionary<string, EDeviceStatus>()
        {
            {"Maintenance", EDeviceStatus.Maintenance },
            {"Working", EDeviceStatus.Working },
            {"Factory", EDeviceStatus.Factory },
            {"InvalidStatus", EDeviceStatus.InvalidStatus }
        };

        /// <summary>
        /// Example: Factory has the value 2, so the third key, "Factory", is returned.
        /// </summary>
        public static string getStatusAsString(EDeviceStatus status)
        {
            var index = (int)status;
            return DeviceStatuses.Keys.ElementAt(index);
        }

        public string device_id { get; set; }
        public string device_uid { get; set; }
        public string userid { get; set; }
        public string device_name { get; set; }
        public string device_description { get; set; }
        public string enabled { get; set; }
        public string installation_name { get; set; }
        public string pwd { get; set; }
        public Dictionary<string, string> attrs { get; set; }
        public string site_id { get; set; }
        public string device_model { get; set; }
        public string device_status { get; set; }
        public List<JSONChannel> channels { get; set; }
        public List<JSONDeviceControl> ctrls { get; set; }
        public DateTime tsupd { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public JSONSite parentSite { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public JSONStair parentStair { get; set; }

        /// <summary>
        /// These resolvers are set up with an action and a list of property names: the first with
        /// Exclude and tsupd, the second with Serialize_Only and the name and description.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static JSONContractResolver DeviceAdderResolver = new JSONContractResolver
        {
            action = JSONContractResolver.Action.Exclude,
            attributeNames = new string[] { "tsupd" }
        };

        [Newtonsoft.Json.JsonIgnore]
        public static JSONContractResolver DeviceInfoSetResolver = new JSONContractResolver
        {
            action = JSONContractResolver.Action.Serialize_Only,
            attributeNames = new string[] { "device_name", "device_description" }
        };

        /// <summary>
        /// Copies only the identifying, descriptive and status fields. device_uid, pwd, attrs,
        /// installation_name, channels, ctrls, tsupd and both parent links keep their current
        /// values on this instance.
        /// </summary>
        public void copyFrom(JSONDevice dev)
        {
            this.device_id = dev.device_id;
            this.device_description = dev.device_description;
            this.device_model = dev.device_model;
            this.device_name = dev.device_name;
            this.device_status = dev.device_status;
            this.enabled = dev.enabled;
            this.site_id = dev.site_id;
            this.userid = dev.userid;
            this.device_model = dev.device_model;
        }

        /// <summary>
        /// A null device_status gives InvalidStatus. So does any string not in the table, because
        /// the lookup is case-sensitive: "working" gives InvalidStatus, not Working.
        /// </summary>
        public EDeviceStatus getStatus()
        {
            EDeviceStatus status = EDeviceStatus.InvalidStatus;
            if (device_status != null)
            {
                if (false == DeviceStatuses.TryGetValue(device_status, out status))
                    status = EDeviceStatus.InvalidStatus;
            }

            return status;
        }

        public void setStatus(EDeviceStatus status)
        {
            device_status = DeviceStatuses.Keys.ElementAt((int)status);
        }

        public bool hasChannels()
        {
            if (channels != null && channels.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The new device starts in the "Maintenance" status. Its channels, ctrls and other fields
        /// stay null.
        /// </summary>
        public static JSONDevice build1083Device(string uid, string name, string description)
        {
            return new JSONDevice
            {
                device_uid = uid,
                device_name = name,
                device_description = description,
                device_status = DeviceStatuses.Keys.ElementAt((int)EDeviceStatus.Maintenance),
                device_model = "1083/83",
            };
        }

        /// <summary>
        /// channels must not be null. Matching is exact string equality on topology, and an empty
        /// array comes back when nothing matches.
        /// </summary>
        public JSONChannel[] getChannelsByTopologic(string topology)
        {
            List<JSONChannel> channels = new List<JSONChannel>();

            foreach (var c in this.channels)
            {
                if (c.topology == topology)
                    channels.Add(c);
            }

            return channels.ToArray();
        }
       
        /// <summary>
        /// channels must not be null. A device counts as anomalous only when it has zero channels
        /// and its model is anything other than "1168/15".
        /// </summary>
        public bool isAnomalous()
        {
            var ret = false;
            if (this.channels.Count == 0 && device_model != "1168/15")
                ret = true;
            return ret;
        }

        public bool CanBeConfiguredWithCallMeSet()
        {
            return (this.device_model != "1168/15");
        }
    }
}
