/*
 * Keeps a device's "systemid" JSON string along with its numeric parse, where -1 marks a missing
 * or non-numeric id.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UPTK_Extension
{
    public class DeviceDescriptorJsonData
    {
        [JsonInclude]
        [JsonRequired]
        [JsonPropertyName("systemid")]
        public string SystemIdAsString { get; set; }

        /// <summary>
        /// Filled in only by the constructors, so setting SystemIdAsString later leaves it stale.
        /// </summary>
        [JsonIgnore]
        public long SystemId { get; set; }

        public DeviceDescriptorJsonData()
        {
            this.SystemIdAsString = "";
            this.SystemId = -1;
        }

        [JsonConstructorAttribute]
        public DeviceDescriptorJsonData(string SystemIdAsString)
        {
            this.SystemIdAsString = SystemIdAsString;
            // For example, "42" gives 42, while "abc" or null gives -1.
            if(long.TryParse(SystemIdAsString, out long result))
            {
                this.SystemId = result;
            }
            else
            {
                this.SystemId = -1;
            }
        }
    }
}
