using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// Groups devices of a site by keeping their ids in device_ids. It resolves ids to device
    /// objects through parentSite.devices. Every method that touches devices needs parentSite to be
    /// set, as JSONSite.addStair and loadStairsFromCloud do.
    /// </summary>
    public class JSONStair : JSONElement
    {
        public string siteId { get; set; } 
        public string name { get; set; }
        public string description { get; set; }  
        public List<String> device_ids;

        [JsonIgnore] public JSONSite parentSite { get;set; }

        public JSONStair(string n="") {
            name = n;
            description = "";
            device_ids = new List<string>();
        }

        /// <summary>
        /// Records the id here and also appends the device object to the site list, so getDevices
        /// can find it later.
        /// </summary>
        public virtual void addDevice(JSONDevice device) {
            if (device_ids == null) {
                device_ids = new List<string>();
            }
            device_ids.Add(device.device_id);
            parentSite.addDevice(device);
        }

        /// <summary>
        /// Iterates the site's devices, not the ids, so results follow the site order and each
        /// device appears once. For example, ids ["b","a","a"] with site devices a, b, c give [a,
        /// b].
        /// </summary>
        public virtual List<JSONDevice> getDevices() {
            List<JSONDevice> ret = new List<JSONDevice>();
            if (device_ids != null && parentSite.devices != null) {
                ret = parentSite.devices.Where(d => device_ids.Contains(d.device_id)).ToList();
            }
            return ret;
        }

        public virtual bool RemoveDevice(JSONDevice device) {
            bool ret;
            ret = device_ids.Remove(device.device_id);
            // The device leaves the site list only if its id was found in this stair.
            if (ret) {
                parentSite.devices.Remove(device);
            }
            return ret;
        }

        public virtual bool hasDeviceConnected() {
            return device_ids != null && device_ids.Count>=1;
        }
    }
}
