/*
 * Holds a device id for System.Text.Json. The required "systemid" property is kept as a string,
 * and the JSON constructor parses it into SystemId. SystemId is excluded from JSON and is set to
 * -1 when parsing fails, as in the parameterless constructor.
 */
using System.Text.Json.Serialization;

namespace UPTK_Extension
{
    public class DeviceDescriptorJsonData
    {
        [JsonInclude]
        [JsonRequired]
        [JsonPropertyName("systemid")]
        public string SystemIdAsString { get; set; }

        [JsonIgnore]
        public long SystemId { get; set; }

        public DeviceDescriptorJsonData()
        {
            SystemIdAsString = "";
            SystemId = -1;// invalid id
        }

        [JsonConstructor]
        public DeviceDescriptorJsonData(string SystemIdAsString)
        {
            this.SystemIdAsString = SystemIdAsString;
            if (long.TryParse(SystemIdAsString, out long sysid))
            {
                SystemId = sysid;
            }
            else
            {
                SystemId = -1;
            }
        }
    }
}
