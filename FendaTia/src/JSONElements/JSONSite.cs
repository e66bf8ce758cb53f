using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using FendaTia.BelbedexHttp;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// Holds one site as sent to and from the server, plus the stairs and devices attached to it in
    /// memory. The stairs and devices lists are marked JsonIgnore, so they never travel with the
    /// site JSON. Stairs are loaded separately from a cloud blob keyed by site_id. They refer to
    /// devices by id and resolve them through the site's devices list, so devices should be filled
    /// before loadStairsFromCloud runs.
    /// </summary>
    public class JSONSite : JSONElement
    {
        /// <summary>
        /// This shared static resolver emits only the listed members. userid, tsupd and kxml_sync
        /// are left out of the JSON it produces.
        /// </summary>
        [JsonIgnore]
        public static JSONContractResolver SiteAdderResolver = new JSONContractResolver() {
                action = JSONContractResolver.Action.Serialize_Only,
                attributeNames = new string[] {"name","description","site_id","system_id",
                                            "norvidor_uid","in_transfer_to","site_owner","site_installer","site_type","last_change_to_installer_data"
                                               }
            };
        public String site_id { get; set; }
        public String name { get; set; }
        public String description { get; set; }
        public String userid { get; set; }
        public DateTime tsupd { get; set; }
        public string system_id { get; set; } 
        public string norvidor_uid { get; set; } 
        public string in_transfer_to { get; set; } 
        public JObject site_owner { get; set; }
        public JObject site_installer { get; set; }
        public int site_type { get; set; }
        public JObject last_change_to_installer_data { get; set; }
        public string kxml_sync { get; set; }

        [JsonIgnore] public List<JSONStair> stairs { get; set; }
        [JsonIgnore] public List<JSONDevice> devices { get; set; }

        /// <summary>
        /// Only the seven listed members are copied. The new site shares the same stairs and
        /// devices list objects as s, so adding to one also changes the other.
        /// </summary>
        public static JSONSite CopyFrom(JSONSite s) {
            return new JSONSite() {
                site_id = s.site_id, name = s.name, description = s.description, userid = s.userid, tsupd = s.tsupd, stairs = s.stairs, devices = s.devices
            };
        }

        public virtual void addStair(JSONStair stair) {
            if(stair == null) {
                return;
            }
            if (stairs == null) {
                stairs = new List<JSONStair>();
            }
            // Sets the back-link that JSONStair.getDevices and addDevice use to reach the site's
            // device list.
            stair.parentSite = this;
            stairs.Add(stair);
        }

        public void addDevice(JSONDevice device) {
            if(devices == null) {
                devices = new List<JSONDevice>();
            }
            devices.Add(device);
        }

        public virtual bool loadStairsFromCloud() {
            bool ret = true;
            // Blocks until the blob download finishes. A null result means no stored stairs, and
            // the method then returns false with stairs left unchanged.
            JArray stairsJObj = BelbedexCloudBlob.getBlobAsJsonArrayAsync("CallMeManager-" + site_id).GetAwaiter().GetResult();
            if (stairsJObj != null) {
                // Replaces any stairs already held. Their parentSite links are rebuilt below
                // because parentSite is not serialized.
                stairs = stairsJObj.ToObject<List<JSONStair>>();
                foreach (JSONStair s in stairs) {
                    s.parentSite = this;
                    // getDevices matches ids against the current devices list. Devices must
                    // already be loaded for their parentStair to be set here.
                    foreach(JSONDevice d in s.getDevices()) {
                        d.parentStair = s;
                    }
                }
                // Skipped if devices is null. Any device that is in no stored stair gets its own
                // stair, named after its installation_name.
                foreach (JSONDevice d in devices ?? new List<JSONDevice>()) {
                    if(d.parentStair == null) {
                        JSONStair n = new JSONStair("");
                        n.name = d.installation_name;
                        n.parentSite = this;
                        n.siteId = site_id;
                        n.device_ids.Add(d.device_id);
                        stairs.Add(n);
                    }
                }
            } else {
                ret = false;
            }
            return ret;

        }
    }
}
