/*
 * Keeps one shared set of discovered devices, a view of it filtered by model, and the operations
 * that read or change their checked, locked and polling state. A discovery pass calls AddDevice
 * for each device, which stages it in temporary lists, carries over its Checked flag from the
 * current device with the same MAC and pre-filters it by the current model. SetDevices then swaps
 * the staged lists in, claims ownership of each device and raises a DeviceCount change, or clears
 * everything when nothing was staged. SetFilter rebuilds the filtered view from the full list.
 * Both lists hold the same DeviceDescriptor objects, so a change made through one view shows in
 * the other.
 */
using DorroVan.Fup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroVia;
using DorroVan.FileTransfer;

namespace DorroVan
{
    public class Configuration : INotifyPropertyChanged
    {

        public class Filter
        {
            /// <summary>
            /// Model value meaning "show every device"; it has no letters, so SetFilter's ToUpper
            /// leaves it unchanged and it still matches here.
            /// </summary>
            public static string NO_FILTER = "***";

            public Filter()
            {
                // A new filter starts with no filtering, so every device is visible.
                Model = NO_FILTER;
            }
            public string Model { get; set; }
        }

        /// <summary>
        /// Created on first read of Instance and reused afterwards.
        /// </summary>
        private static Configuration m_singleton;
        /// <summary>
        /// Records the mode last passed to SetPollingMode; it starts as FULL.
        /// </summary>
        private ePollingMode m_pollingMode = ePollingMode.FULL;
        /// <summary>
        /// Staging lists for the current discovery pass: null outside a pass, created by the first
        /// AddDevice and handed over then nulled by SetDevices.
        /// </summary>
        private List<DeviceDescriptor> m_tempDeviceList;
        private List<DeviceDescriptor> m_tempFilterList;

        /// <summary>
        /// Private, so the only way to get an instance is through Instance.
        /// </summary>
        private Configuration()
        {
            ModelFilter = new Filter();
            Devices = new List<DeviceDescriptor>();
            FilteredDevices = new List<DeviceDescriptor>();
        }

        public static Configuration Instance
        {
            get
            {
                if (m_singleton == null) // if the singleton has been used for the first time...
                {
                    m_singleton = new Configuration(); // then create the instance
                }
                return m_singleton;       // return the instance
            }
        }

        
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised through OnDeviceDataChanged with the device itself as sender, not this
        /// configuration.
        /// </summary>
        public event PropertyChangedEventHandler DeviceDataChanged;
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion Events

        #region Properties
        private Filter ModelFilter { get; set; }
        private List<DeviceDescriptor> Devices { get; set; }
        /// <summary>
        /// Subset of the objects in Devices that match ModelFilter, in the same order as Devices.
        /// </summary>
        private List<DeviceDescriptor> FilteredDevices { get; set; }

        /// <summary>
        /// Counts every device, ignoring the model filter.
        /// </summary>
        public int DeviceCount
        {
            get { return Devices.Count; }
        }
        public bool Initialized { get; set; }
        /// <summary>
        /// Set from the flag passed to SetDevices and reset to false by ClearDevices.
        /// </summary>
        public bool DorroVan { get; private set; }
        #endregion Properties

        #region Access Methods
        /// <summary>
        /// Uppercases the model so matching ignores case: SetFilter("ab12") selects devices whose
        /// model is "AB12" or "Ab12".
        /// </summary>
        public void SetFilter(string model)
        {
            ModelFilter.Model = model.ToUpper();

            if (ModelFilter.Model == Configuration.Filter.NO_FILTER)
            {
                // A copy rather than Devices itself, so the two properties never share one list
                // instance.
                FilteredDevices = GetAllDevices();
            }
            else
            {
                List<DeviceDescriptor> tempFilterList = new List<DeviceDescriptor>();
                foreach (DeviceDescriptor device in Devices)
                {
                    if (ModelFilter.Model == device.Model.ToUpper())
                        tempFilterList.Add(device);
                }
                FilteredDevices = tempFilterList;
            }
        }

        public List<string> GetModelList()
        {
            // Distinct keeps the sorted order, but it compares case-sensitively, so "ab" and "AB"
            // both appear.
            return Devices.Select(o => o.Model).OrderBy(Model => Model).Distinct().ToList();
        }

        internal void OnDeviceDataChanged(DeviceDescriptor deviceDescriptor, String propertyName)
        {
            if (this.DeviceDataChanged != null)
                this.DeviceDataChanged(deviceDescriptor, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Access Methods

        #region Device Methods
        /// <summary>
        /// Ends a discovery pass and must come after that pass's AddDevice calls; the staged lists
        /// replace the current ones.
        /// </summary>
        public void SetDevices(bool dorroVanFound)
        {
            DorroVan = dorroVanFound;

            if (m_tempDeviceList != null)
            {
                Devices = m_tempDeviceList;
                FilteredDevices = m_tempFilterList;

                foreach (DeviceDescriptor device in Devices)
                {
                    device.Owner = this;
                    Utils.LogV("Device type <" + device.Model + "> [IP:" + device.IpAddr + " MAC:" + device.MacAddr + "] detected");
                }
                // Makes the IPC_SERVER group all-or-nothing: if one of three servers is checked,
                // all three become checked.
                List<DeviceDescriptor> list = GetGroupDevices(DeviceDescriptor.eGroupSelection.IPC_SERVER);
                if (list.Count > 0)
                {
                    bool allChecked = list.Any(x => x.Checked);
                    CheckGroup(DeviceDescriptor.eGroupSelection.IPC_SERVER, allChecked);
                }

                Initialized = true;
                NotifyPropertyChanged("DeviceCount");
            }
            else
            {
                // No device was staged, so the empty result replaces the old list; ClearDevices
                // sets Initialized to false, which the next line reverses.
                ClearDevices();
                Initialized = true;
            }

            Utils.LogV(String.Format("Total devices in configuration = {0}", DeviceCount));
            // Drops the staging lists so the next AddDevice starts a new pass.
            m_tempDeviceList = null;
            m_tempFilterList = null;
        }


        public void AddDevice(DeviceDescriptor dev)
        {
            if (m_tempDeviceList == null)
            {
                m_tempDeviceList = new List<DeviceDescriptor>();
                m_tempFilterList = new List<DeviceDescriptor>();
            }
            // Ids are 1-based within a pass: the third device added gets Id 3.
            dev.Id = this.m_tempDeviceList.Count + 1;

            // Preserve checked
            int index = Devices.FindIndex(d => d.MacAddr.Equals(dev.MacAddr));
            if (index >= 0)
            {
                DeviceDescriptor oldDev = Devices[index];
                dev.Checked = oldDev.Checked;
            }

            // Filtering is decided with the filter in force now; a later SetFilter rebuilds the
            // view from Devices.
            if (ModelFilter.Model == Configuration.Filter.NO_FILTER || dev.Model.ToUpper() == ModelFilter.Model)
            {
                m_tempFilterList.Add(dev);
            }
            m_tempDeviceList.Add(dev);
        }

        public void UpdateDevice(DeviceDescriptor src)
        {
            if (src == null)
                return;

            // Matches by MAC in the current list only; a device that is only staged, or an unknown
            // MAC, is ignored.
            DeviceDescriptor device = this.GetDevice(src.MacAddr);
            if (device != null)
            {
                Utils.LogV("Updating device descriptor [MAC=" + device.MacAddr + "]");
                device.UpdateData(src);
            }
        }

        public void ClearDevices()
        {
            // Empties both lists in place, so references held to these lists also become empty,
            // while copies from GetAllDevices keep their items.
            FilteredDevices.Clear();
            Devices.Clear();
            DorroVan = false;
            Initialized = false;

            NotifyPropertyChanged("DeviceCount");
        }

        /// <summary>
        /// Returns a new list holding the same device objects, so callers can enumerate it while
        /// the stored list is replaced.
        /// </summary>
        public List<DeviceDescriptor> GetAllDevices()
        {
            return new List<DeviceDescriptor>(Devices);
        }

        public List<DeviceDescriptor> GetFilteredDevices()
        {
            return new List<DeviceDescriptor>(FilteredDevices);
        }

        /// <summary>
        /// True only when every distinct model has local "test" info marked Tested; with models A
        /// and B where only A qualifies, 1 != 2 gives false. No devices also gives false.
        /// </summary>
        public bool CheckFupReadyForAllModels()
        {
            List<string> modelList = this.GetModelList();
            if (modelList.Count == 0)
                return false;

            int checkForModel = 0;

            foreach (String model in modelList)
            {
                FtpInformation fupInfo = FWUpdateManager.Instance.GetLocalFupInfo(model, "test");
                if ((fupInfo != null) && fupInfo.Tested)
                {
                    checkForModel += 1;
                }
            }
            return (checkForModel == modelList.Count);
        }

        /// <summary>
        /// Bit flags, one per version state present: devices in UNDEFINED and MATCH give 0x1 | 0x8
        /// = 9; no devices give 0.
        /// </summary>
        public int GetDeviceVersionStatus()
        {
            int status = 0;
            List<DeviceDescriptor> devices = GetAllDevices();

            if (devices.Any(x => x.VersionMatch == DeviceDescriptor.eVersionMatch.UNDEFINED))
                status |= 0x1;
            if (devices.Any(x => x.VersionMatch == DeviceDescriptor.eVersionMatch.OBSOLETE))
                status |= 0x2;
            if (devices.Any(x => x.VersionMatch == DeviceDescriptor.eVersionMatch.MISMATCH))
                status |= 0x4;
            if (devices.Any(x => x.VersionMatch == DeviceDescriptor.eVersionMatch.MATCH))
                status |= 0x8;

            return status;
        }

        public List<DeviceDescriptor> GetGroupDevices(DeviceDescriptor.eGroupSelection group)
        {
            return Devices.Where(x => x.GroupSelection == group).ToList();
        }

        /// <summary>
        /// Returns the first device with this MAC, or null when none matches.
        /// </summary>
        internal DeviceDescriptor GetDevice(String macAddress)
        {
            int index = Devices.FindIndex(t => t.MacAddr.Equals(macAddress));
            if (index < 0)
                return null;

            return Devices[index];
        }

        public bool IsAllChecked()
        {
            // An empty list counts as not all checked.
            if (DeviceCount <= 0)
                return false;

            bool anyNotChecked = Devices.Any(x => x.Checked == false);
            return (!anyNotChecked);
        }

        public bool IsAllVisibleChecked()
        {
            if (FilteredDevices.Count <= 0)
                return false;

            bool anyNotChecked = FilteredDevices.Any(x => x.Checked == false);
            return (!anyNotChecked);
        }

        /// <summary>
        /// OFF stops polling on every device and idles its state; PROTECTED keeps full polling for
        /// IPC servers, models in Models_Flexable and obsolete versions, and idles the rest; FULL
        /// re-enables polling without touching state. Any other value changes no device but is
        /// still stored.
        /// </summary>
        public void SetPollingMode(ePollingMode pollingMode)
        {
            if (pollingMode == ePollingMode.OFF)
            {
                foreach (DeviceDescriptor dev in Devices)
                {
                    dev.Polling = ePollingMode.OFF;
                    dev.SetInactive(FWUpdateState.IDLE, FWUpdateSubstate.IDLE, "");
                }
            }
            else if (pollingMode == ePollingMode.PROTECTED)
            {
                foreach (DeviceDescriptor dev in Devices)
                {
                    if (dev.GroupSelection == DeviceDescriptor.eGroupSelection.IPC_SERVER)
                    {
                        dev.Polling = ePollingMode.FULL;
                        continue;
                    }
                    if (FupInfo.Models_Flexable.Contains(dev.Model))
                    {
                        dev.Polling = ePollingMode.FULL;
                        continue;
                    }
                    if (dev.VersionMatch == DeviceDescriptor.eVersionMatch.OBSOLETE)
                    {
                        dev.Polling = ePollingMode.FULL;
                        continue;
                    }
                    dev.Polling = ePollingMode.PROTECTED;
                    dev.SetInactive(FWUpdateState.IDLE, FWUpdateSubstate.IDLE, "");
                }
            }
            else if (pollingMode == ePollingMode.FULL)
            {
                foreach (DeviceDescriptor dev in Devices)
                {
                    dev.Polling = ePollingMode.FULL;
                }
            }

            m_pollingMode = pollingMode;
        }

        public int GetGroupCount(DeviceDescriptor.eGroupSelection group)
        {
            return Devices.Count(x => x.GroupSelection == group);
        }

        public void CheckGroup(DeviceDescriptor.eGroupSelection group, bool check)
        {
            foreach (DeviceDescriptor dev in Devices)
            {
                if (dev.GroupSelection == group)
                {
                    // GroupSelecting is true only while Checked is written here and is reset right
                    // after.
                    dev.GroupSelecting = true;
                    dev.Checked = check;
                    dev.GroupSelecting = false;
                }
            }
        }

        public void LockAll(bool locked)
        {
            foreach (DeviceDescriptor dev in Devices)
            {
                dev.Locked = locked;
            }
        }

        public void CheckAll(bool check)
        {
            foreach (DeviceDescriptor dev in Devices)
            {
                // Unlike CheckGroup, this writes Checked without setting GroupSelecting.
                dev.Checked = check;
            }
        }

        public void CheckVisible(bool check)
        {
            foreach (DeviceDescriptor dev in FilteredDevices)
            {
                dev.Checked = check;
            }
        }

        public void ToggleCheckVisible()
        {
            foreach (DeviceDescriptor dev in FilteredDevices)
            {
                // Flips each device separately, so a mixed selection becomes its inverse rather
                // than all on or all off.
                bool check = !dev.Checked;
                dev.Checked = check;
            }
        }

        /// <summary>
        /// Unchecks visible devices whose version already matches; IPC servers are only counted,
        /// and the group is unchecked as a whole when all of them matched. With two servers, both
        /// visible and matching, the group is cleared; if one differs, both stay as they were.
        /// </summary>
        public void UncheckVisibleUpdated()
        {
            int ipcServerCounter = 0;
            int allIpcServers = GetGroupCount(DeviceDescriptor.eGroupSelection.IPC_SERVER);

            foreach (DeviceDescriptor dev in FilteredDevices)
            {
                if (dev.VersionMatch == DeviceDescriptor.eVersionMatch.MATCH)
                {
                    if (dev.GroupSelection == DeviceDescriptor.eGroupSelection.IPC_SERVER)
                        ipcServerCounter++;
                    else
                        dev.Checked = false;
                }
            }
            // With no IPC servers both counts are 0, and CheckGroup on the empty group changes
            // nothing.
            if (ipcServerCounter == allIpcServers)
                CheckGroup(DeviceDescriptor.eGroupSelection.IPC_SERVER, false);
        }

        /// <summary>
        /// Same rule as UncheckVisibleUpdated, but selects devices whose status is not OPERATIONAL
        /// instead of devices whose version matches.
        /// </summary>
        public void UncheckVisibleNotAlive()
        {
            int ipcServerCounter = 0;
            int allIpcServers = GetGroupCount(DeviceDescriptor.eGroupSelection.IPC_SERVER);

            foreach (DeviceDescriptor dev in FilteredDevices)
            {
                if (dev.Status != DeviceDescriptor.eDeviceStatus.OPERATIONAL)
                {
                    if (dev.GroupSelection == DeviceDescriptor.eGroupSelection.IPC_SERVER)
                        ipcServerCounter++;
                    else
                        dev.Checked = false;
                }
            }
            if (ipcServerCounter == allIpcServers)
                CheckGroup(DeviceDescriptor.eGroupSelection.IPC_SERVER, false);
        }

        #endregion Devices Methods
    }

}
