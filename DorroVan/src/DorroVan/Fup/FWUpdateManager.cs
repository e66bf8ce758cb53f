using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DorroVan.FileTransfer;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace DorroVan.Fup
{
    /// <summary>
    /// The firmware-update engine. It drives the checked devices of DeviceList through one command
    /// at a time (ManagerState):
    ///   IDLE -> SAFE_DOWNLOAD / SMART_UPDATE (StartUpdate) -> IDLE when every device completed, or
    ///   WARNING when one failed; WARNING -> CLEAR_WARNING (ClearErrors) -> IDLE when every failed
    ///   device confirmed the cancel, WARNING when not; IDLE -> APPLY_FLEX_OPT (SetFlexConf) -> IDLE
    ///   or WARNING; IDLE -> SRV_MONITOR (StartServerMonitor) -> IDLE once the remote server is done
    ///   and CanStopMonitor. A device error reported while IDLE also leads to WARNING.
    /// Devices whose version is OBSOLETE (another major version than the package) take the safe path
    /// (S_DOWNLOAD_SET, S_DOWNLOADING, S_DOWNLOAD_READY, S_UPDATE_SETTING, REBOOTING, UPDATE_COMPLETED),
    /// MISMATCH ones the smart path (DOWNLOAD_SET, DOWNLOADING, DOWNLOAD_COMPLETED, UPDATE_SETTING,
    /// UPDATING, REBOOT_SET, REBOOTING, UPDATE_COMPLETED). Only devices under FULL polling are driven.
    ///
    /// Commands go over the standard interface (component FUP_SRV_STD_INT, command CMD_UPGRADE,
    /// sub-command SAFE_DOWNLOAD, SMART_UPDATE, FLEX_OPTIONS, CANCEL or GET_STATUS, parameter
    /// "mac|ip|localMac[|url|version]" or "mac|ip|localMac|flexOptions"); the device fetches the
    /// firmware from the local FTP/TFTP server at url. Devices report through RxWorker
    /// (OnDeviceMessage) as "SUBSTATE|progress|version|info", the remote server (PASSIVE mode) through
    /// DEV_STATUS (OnServerMessage) as key = mac, fields "STATUS|progress|version".
    /// A command without answer is sent again (the *_RETRY substates) up to MaxCommandRetries times,
    /// then the device is in COMMAND_ERROR; a started device silent for ReportTimeoutMs is in DEVICE_ERROR.
    /// State changes are made under one lock and raised on the thread that makes them (the engine
    /// thread every TickMs, or the caller of a command), one at a time and in order.
    /// </summary>
    public class FWUpdateManager : INotifyPropertyChanged, IDisposable, IFupCapabilityHandler
    {
        public delegate void CommandProgressEventHandler(double progress);

        public event CommandProgressEventHandler CommandProgressEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        internal const int TickMs = 500;
        private const int PollingPeriodMs = 10000;
        private const int CommandTimeoutMs = 20000;
        private const int ReportTimeoutMs = 300000;
        private const int MaxCommandRetries = 3;

        private enum eJob
        {
            SAFE,
            SMART,
            FLEX,
            CANCEL
        }

        /// <summary>
        /// One device in the running command.
        /// </summary>
        private class DeviceJob
        {
            public DeviceDescriptor Device;
            public eJob Kind;
            public FtpInformation Fup;
            public int Retries;
            public bool Confirmed;
            public DateTime LastReport;
        }

        private static readonly FWUpdateSubstate[] ErrorSubstates =
        {
            FWUpdateSubstate.DOWNLOAD_ERROR, FWUpdateSubstate.DEVICE_ERROR, FWUpdateSubstate.COMMAND_ERROR, FWUpdateSubstate.ILLEGAL_COMMAND
        };

        private static readonly object m_instanceLock = new object();
        private static FWUpdateManager m_instance;

        private readonly object m_lock = new object();
        private readonly Dictionary<string, DeviceJob> m_jobs = new Dictionary<string, DeviceJob>();
        private List<DeviceDescriptor> m_deviceList = new List<DeviceDescriptor>();
        private List<FtpInformation> m_localMup = new List<FtpInformation>();
        private Dictionary<string, string> m_remoteMup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private volatile FWUpdateState m_state = FWUpdateState.IDLE;
        private volatile bool m_automaticRefresh;
        private volatile bool m_singleCycle;
        private volatile bool m_idleError;
        private volatile bool m_disposed;
        private DateTime m_lastPolling = DateTime.MinValue;
        private double m_lastProgress = -1;

        private readonly Thread m_engine;
        private Dispatcher m_supervisor;

        private FWUpdateManager()
        {
            m_engine = new Thread(EngineLoop) { IsBackground = true, Name = "FUP engine" };
            m_engine.Start();
        }

        public static FWUpdateManager Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new FWUpdateManager();
                    }
                    return m_instance;
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties
        /// <summary>
        /// A dispatcher on its own thread for the callers' long waits (mode detection/switch), so
        /// they neither block the window nor the engine.
        /// </summary>
        public Dispatcher Supervisor
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_supervisor == null)
                    {
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread t = new Thread(() =>
                        {
                            m_supervisor = Dispatcher.CurrentDispatcher;
                            ready.Set();
                            Dispatcher.Run();
                        }) { IsBackground = true, Name = "FUP supervisor" };
                        t.Start();
                        ready.WaitOne();
                    }
                    return m_supervisor;
                }
            }
        }

        public FWUpdateState ManagerState
        {
            get { return m_state; }
        }

        /// <summary>
        /// When on, the devices under FULL polling are asked for their status every PollingPeriodMs.
        /// </summary>
        public bool AutomaticRefresh
        {
            get { return m_automaticRefresh; }
            set
            {
                if (m_automaticRefresh != value)
                {
                    m_automaticRefresh = value;
                    Utils.LogV("AutomaticRefresh = " + value.ToString());
                    NotifyPropertyChanged("AutomaticRefresh");
                }
            }
        }

        /// <summary>
        /// False while the remote server runs the update (PASSIVE mode): the monitor does not end.
        /// </summary>
        public bool CanStopMonitor { get; set; } = true;

        public bool CanUpdate
        {
            get
            {
                lock (m_lock)
                {
                    return m_state == FWUpdateState.IDLE && GetUpdateTargets().Count > 0;
                }
            }
        }

        public bool CommandRunning
        {
            get { return m_state != FWUpdateState.IDLE && m_state != FWUpdateState.WARNING; }
        }

        /// <summary>
        /// True while a package (local or remote) is known.
        /// </summary>
        public bool MupReady
        {
            get { return m_localMup.Count > 0 || m_remoteMup.Count > 0; }
        }

        public List<DeviceDescriptor> DeviceList
        {
            get { lock (m_lock) { return new List<DeviceDescriptor>(m_deviceList); } }
            set
            {
                lock (m_lock)
                {
                    m_deviceList = value ?? new List<DeviceDescriptor>();
                }
                SetCanExeCommands();
            }
        }

        public IEnumerable<DeviceDescriptor> SelectedDevices
        {
            get { return DeviceList.Where(d => d.Checked); }
        }

        public string LocalNetworkMac { get; set; } = string.Empty;
        #endregion

        #region Packages
        /// <summary>
        /// The package imported on this PC (null: none); the devices get their firmware from it.
        /// </summary>
        public void SetLocalMupInfo(List<FtpInformation> fupList)
        {
            lock (m_lock)
            {
                m_localMup = fupList != null ? new List<FtpInformation>(fupList) : new List<FtpInformation>();
            }
            Utils.LogV("Local MUP: " + string.Join(", ", m_localMup.Select(x => x.DestinationModel + "=" + x.FileVersion)));
            NotifyPropertyChanged("MupReady");
            SetCanExeCommands();
        }

        /// <summary>
        /// The package of the remote server (MUP_INFO fields "model:version"; null: none). It only
        /// serves to show how far each device is from it.
        /// </summary>
        public void SetRemoteMupInfo(List<string> info)
        {
            Dictionary<string, string> remote = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string field in info ?? new List<string>())
            {
                string[] pair = field.Split(':');
                if (pair.Length == 2 && pair[0].Trim().Length > 0)
                {
                    remote[pair[0].Trim()] = pair[1].Trim();
                }
            }
            lock (m_lock)
            {
                m_remoteMup = remote;
            }
            NotifyPropertyChanged("MupReady");
            SetCanExeCommands();
        }

        /// <summary>
        /// The local package entry of model, or null; caller only names who asks, for the log.
        /// </summary>
        public FtpInformation GetLocalFupInfo(string model, string caller)
        {
            lock (m_lock)
            {
                FtpInformation info = m_localMup.FirstOrDefault(x => string.Equals(x.DestinationModel, model, StringComparison.OrdinalIgnoreCase));
                if (info == null)
                {
                    Utils.LogV("No local firmware for model <" + model + "> (" + caller + ")");
                }
                return info;
            }
        }

        /// <summary>
        /// MATCH for the package version, OBSOLETE for another major version (safe download),
        /// MISMATCH otherwise (smart update), UNDEFINED without a package entry for the model.
        /// </summary>
        private DeviceDescriptor.eVersionMatch ComputeVersionMatch(DeviceDescriptor dev)
        {
            string target = m_localMup.FirstOrDefault(x => string.Equals(x.DestinationModel, dev.Model, StringComparison.OrdinalIgnoreCase))?.FileVersion;
            if (target == null && !m_remoteMup.TryGetValue(dev.Model ?? string.Empty, out target))
            {
                return DeviceDescriptor.eVersionMatch.UNDEFINED;
            }
            if (FWCheckManager.CompareVersions(dev.Version, target) == 0)
            {
                return DeviceDescriptor.eVersionMatch.MATCH;
            }
            return FWCheckManager.VersionParts(dev.Version)[0] != FWCheckManager.VersionParts(target)[0]
                ? DeviceDescriptor.eVersionMatch.OBSOLETE
                : DeviceDescriptor.eVersionMatch.MISMATCH;
        }

        /// <summary>
        /// Recomputes each device's VersionMatch and what the commands may do now.
        /// </summary>
        public void SetCanExeCommands()
        {
            lock (m_lock)
            {
                foreach (DeviceDescriptor dev in m_deviceList)
                {
                    DeviceDescriptor.eVersionMatch match = ComputeVersionMatch(dev);
                    if (dev.VersionMatch != match)
                    {
                        dev.VersionMatch = match;
                    }
                }
            }
            NotifyPropertyChanged("CanUpdate");
            NotifyPropertyChanged("CommandRunning");
        }

        /// <summary>
        /// Checked devices under FULL polling whose model has a tested local firmware they do not run.
        /// </summary>
        private List<DeviceJob> GetUpdateTargets()
        {
            List<DeviceJob> targets = new List<DeviceJob>();
            foreach (DeviceDescriptor dev in m_deviceList.Where(d => d.Checked && d.Polling == ePollingMode.FULL))
            {
                FtpInformation fup = m_localMup.FirstOrDefault(x => x.Tested && string.Equals(x.DestinationModel, dev.Model, StringComparison.OrdinalIgnoreCase));
                DeviceDescriptor.eVersionMatch match = ComputeVersionMatch(dev);
                if (fup != null && (match == DeviceDescriptor.eVersionMatch.OBSOLETE || match == DeviceDescriptor.eVersionMatch.MISMATCH))
                {
                    targets.Add(new DeviceJob
                    {
                        Device = dev,
                        Kind = match == DeviceDescriptor.eVersionMatch.OBSOLETE ? eJob.SAFE : eJob.SMART,
                        Fup = fup
                    });
                }
            }
            return targets;
        }
        #endregion

        #region Commands
        public bool StartUpdate()
        {
            List<DeviceJob> targets;
            lock (m_lock)
            {
                if (m_state != FWUpdateState.IDLE)
                {
                    Utils.LogV("StartUpdate refused in state " + m_state.ToString());
                    return false;
                }

                targets = GetUpdateTargets();
                if (targets.Count == 0)
                {
                    Utils.LogV("StartUpdate: no device to update");
                    return false;
                }

                m_jobs.Clear();
                foreach (DeviceJob job in targets)
                {
                    m_jobs[job.Device.MacAddr] = job;
                    SendJob(job);
                }

                Utils.LogN("Update started for " + targets.Count + " devices");
                SetManagerState(targets.Any(j => j.Kind == eJob.SAFE) ? FWUpdateState.SAFE_DOWNLOAD : FWUpdateState.SMART_UPDATE);
                return true;
            }
        }

        /// <summary>
        /// In WARNING: sends the cancel to every device in error and waits for the confirmations.
        /// </summary>
        public void ClearErrors()
        {
            lock (m_lock)
            {
                if (m_state != FWUpdateState.WARNING)
                {
                    Utils.LogV("ClearErrors ignored in state " + m_state.ToString());
                    return;
                }

                m_jobs.Clear();
                m_idleError = false;
                foreach (DeviceDescriptor dev in m_deviceList.Where(d => IsError(d.Substate)))
                {
                    DeviceJob job = new DeviceJob { Device = dev, Kind = eJob.CANCEL };
                    m_jobs[dev.MacAddr] = job;
                    SendJob(job);
                }
                Utils.LogN("Clearing errors of " + m_jobs.Count + " devices");
                SetManagerState(FWUpdateState.CLEAR_WARNING);
            }
        }

        /// <summary>
        /// Sends its flex options to every checked device of a model that has them.
        /// </summary>
        public void SetFlexConf()
        {
            lock (m_lock)
            {
                if (m_state != FWUpdateState.IDLE)
                {
                    Utils.LogV("SetFlexConf refused in state " + m_state.ToString());
                    return;
                }

                m_jobs.Clear();
                foreach (DeviceDescriptor dev in m_deviceList.Where(d => d.Checked && FupInfo.Models_Flexable.Contains(d.Model)))
                {
                    FtpInformation fup = m_localMup.FirstOrDefault(x => string.Equals(x.DestinationModel, dev.Model, StringComparison.OrdinalIgnoreCase));
                    if (fup != null && !string.IsNullOrEmpty(fup.FlexOptions))
                    {
                        DeviceJob job = new DeviceJob { Device = dev, Kind = eJob.FLEX, Fup = fup };
                        m_jobs[dev.MacAddr] = job;
                        SendJob(job);
                    }
                }
                if (m_jobs.Count == 0)
                {
                    Utils.LogV("SetFlexConf: no device with flex options");
                    return;
                }
                Utils.LogN("Flex options sent to " + m_jobs.Count + " devices");
                SetManagerState(FWUpdateState.APPLY_FLEX_OPT);
            }
        }

        /// <summary>
        /// Follows the update the remote server runs (PASSIVE mode), from its DEV_STATUS reports.
        /// </summary>
        public void StartServerMonitor()
        {
            lock (m_lock)
            {
                if (m_state == FWUpdateState.IDLE)
                {
                    SetManagerState(FWUpdateState.SRV_MONITOR);
                }
            }
        }

        /// <summary>
        /// Runs one polling cycle now, whatever AutomaticRefresh says.
        /// </summary>
        public void StartStopRefresh()
        {
            m_singleCycle = true;
        }

        private void SendJob(DeviceJob job)
        {
            DeviceDescriptor dev = job.Device;
            string subCommand;
            string parameter = dev.MacAddr + "|" + dev.IpAddr + "|" + LocalNetworkMac;
            FWUpdateSubstate substate;

            switch (job.Kind)
            {
                case eJob.SAFE:
                    subCommand = "SAFE_DOWNLOAD";
                    substate = job.Retries == 0 ? FWUpdateSubstate.S_DOWNLOAD_SET : FWUpdateSubstate.S_DOWNLOAD_RETRY;
                    parameter += "|" + FirmwareUrl(job.Fup) + "|" + job.Fup.FileVersion;
                    break;
                case eJob.SMART:
                    subCommand = "SMART_UPDATE";
                    substate = job.Retries == 0 ? FWUpdateSubstate.DOWNLOAD_SET : FWUpdateSubstate.DOWNLOAD_RETRY;
                    parameter += "|" + FirmwareUrl(job.Fup) + "|" + job.Fup.FileVersion;
                    break;
                case eJob.FLEX:
                    subCommand = "FLEX_OPTIONS";
                    substate = FWUpdateSubstate.FLEXOPTIONS_SETTING;
                    parameter += "|" + job.Fup.FlexOptions;
                    break;
                default:
                    subCommand = "CANCEL";
                    substate = job.Retries == 0 ? FWUpdateSubstate.CANCEL_SET : FWUpdateSubstate.CANCEL_RETRY;
                    break;
            }

            job.Confirmed = false;
            job.LastReport = DateTime.Now;
            dev.State = StateOf(job.Kind);
            dev.Substate = substate;
            dev.DownloadPercentage = 0;
            if (!SendCommand(subCommand, parameter))
            {
                dev.WriteLog(subCommand + " not sent");
            }
        }

        private static FWUpdateState StateOf(eJob kind)
        {
            switch (kind)
            {
                case eJob.SAFE: return FWUpdateState.SAFE_DOWNLOAD;
                case eJob.SMART: return FWUpdateState.SMART_UPDATE;
                case eJob.FLEX: return FWUpdateState.APPLY_FLEX_OPT;
                default: return FWUpdateState.CLEAR_WARNING;
            }
        }

        private static string FirmwareUrl(FtpInformation fup)
        {
            return fup.Protocol + "://" + FWCheckManager.Instance.LocalNetworkIp + ":" + FtpInformation.GetLocalServerPort(fup.Protocol) + "/" + fup.FileName;
        }

        private static bool SendCommand(string subCommand, string parameter)
        {
            try
            {
                IPSStandardMessage msg = new IPSStandardMessage
                {
                    component = StandardInterface.FUP_COMPONENT,
                    command = StandardInterface.FUP_COMMAND,
                    subCommand = subCommand,
                    parameter = parameter
                };
                return msg.SendCommand() >= 0;
            }
            catch (Exception e)
            {
                Utils.LogException(e);
                return false;
            }
        }
        #endregion

        #region Reports
        private DeviceDescriptor FindDevice(string mac)
        {
            string key = NormalizeMac(mac);
            return m_deviceList.FirstOrDefault(d => NormalizeMac(d.MacAddr) == key);
        }

        private static string NormalizeMac(string mac)
        {
            return (mac ?? string.Empty).Replace(":", "").Replace("-", "").ToUpperInvariant();
        }

        private static bool IsError(FWUpdateSubstate substate)
        {
            return ErrorSubstates.Contains(substate);
        }

        /// <summary>
        /// A status report of a device: "SUBSTATE|progress|version|info".
        /// </summary>
        public void OnDeviceMessage(string ip, string mac, string message)
        {
            string[] fields = (message ?? string.Empty).Trim().Trim('\0').Split('|');
            if (!Enum.TryParse(fields[0].Trim(), out FWUpdateSubstate substate) || !Enum.IsDefined(typeof(FWUpdateSubstate), substate))
            {
                Utils.LogV("Unknown device message from " + mac + ": " + message);
                return;
            }
            double.TryParse(fields.Length > 1 ? fields[1] : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double progress);
            string version = fields.Length > 2 ? fields[2].Trim() : string.Empty;
            string info = fields.Length > 3 ? fields[3].Trim() : string.Empty;

            lock (m_lock)
            {
                DeviceDescriptor dev = FindDevice(mac);
                if (dev == null)
                {
                    Utils.LogV("Message from unknown device " + mac + " [" + ip + "]: " + message);
                    return;
                }

                dev.Status = DeviceDescriptor.eDeviceStatus.OPERATIONAL;
                if (version.Length > 0 && dev.Version != version)
                {
                    dev.Version = version;
                    dev.VersionMatch = ComputeVersionMatch(dev);
                }

                if (m_jobs.TryGetValue(dev.MacAddr, out DeviceJob job) && job.Kind != eJob.CANCEL && job.Kind != eJob.FLEX && substate == FWUpdateSubstate.IDLE)
                {
                    // An idle device in an update has either not started yet or has come back
                    // from its reboot: with the package version that is the end of its update.
                    // One that has not started is no answer to the command, which is sent again
                    // when it times out.
                    if (dev.Substate == FWUpdateSubstate.REBOOTING || dev.Substate == FWUpdateSubstate.REBOOT_SET)
                    {
                        substate = dev.VersionMatch == DeviceDescriptor.eVersionMatch.MATCH ? FWUpdateSubstate.UPDATE_COMPLETED : FWUpdateSubstate.DEVICE_ERROR;
                        info = substate == FWUpdateSubstate.DEVICE_ERROR ? "Version " + dev.Version + " after the update" : info;
                    }
                    else
                    {
                        return;
                    }
                }
                else if (job != null && job.Kind == eJob.CANCEL && substate == FWUpdateSubstate.IDLE)
                {
                    substate = FWUpdateSubstate.CANCEL_CONFIRMED;
                }

                if (job != null)
                {
                    job.Confirmed = true;
                    job.LastReport = DateTime.Now;
                }
                else if (IsError(substate) && m_state == FWUpdateState.IDLE)
                {
                    m_idleError = true;
                }

                dev.Substate = substate;
                dev.DownloadPercentage = progress;
                dev.StateInfo = info;
                if (IsError(substate))
                {
                    dev.WriteLog(substate.ToString() + " " + info, Log.eVerbosity.V_INFO);
                }
            }
        }

        /// <summary>
        /// A DEV_STATUS report of the remote server: key is the device MAC, fields
        /// "STATUS|progress|version" with STATUS one of IDLE, DEAD, DOWNLOADING, ERROR, UPDATING.
        /// </summary>
        public void OnServerMessage(string key, List<string> fields)
        {
            if (fields == null || fields.Count == 0 || !Enum.TryParse("R_" + fields[0].Trim().Replace("R_", ""), out FWUpdateSubstate substate))
            {
                Utils.LogV("Unknown server message for " + key);
                return;
            }
            double progress = 0;
            if (fields.Count > 1)
            {
                double.TryParse(fields[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out progress);
            }

            lock (m_lock)
            {
                DeviceDescriptor dev = FindDevice(key);
                if (dev == null)
                {
                    return;
                }
                if (fields.Count > 2 && fields[2].Trim().Length > 0 && dev.Version != fields[2].Trim())
                {
                    dev.Version = fields[2].Trim();
                    dev.VersionMatch = ComputeVersionMatch(dev);
                }
                dev.Status = substate == FWUpdateSubstate.R_DEAD ? DeviceDescriptor.eDeviceStatus.NOT_RESPONDING : DeviceDescriptor.eDeviceStatus.OPERATIONAL;
                dev.State = FWUpdateState.SRV_MONITOR;
                dev.Substate = substate;
                dev.DownloadPercentage = progress;
            }
        }
        #endregion

        #region Engine
        private void SetManagerState(FWUpdateState state)
        {
            if (m_state == state)
            {
                return;
            }
            m_state = state;
            m_lastProgress = -1;
            Utils.LogN("FUP manager state = " + state.ToString());
            NotifyPropertyChanged("ManagerState");
            NotifyPropertyChanged("CanUpdate");
            NotifyPropertyChanged("CommandRunning");
        }

        private void EngineLoop()
        {
            while (!m_disposed)
            {
                Thread.Sleep(TickMs);
                try
                {
                    Tick();
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                }
            }
        }

        /// <summary>
        /// One engine step: timeouts and retries, the next state, polling and progress.
        /// </summary>
        private void Tick()
        {
            double progress = -1;

            lock (m_lock)
            {
                FWUpdateState state = m_state;
                FWUpdateState next = state;
                DateTime now = DateTime.Now;
                switch (state)
                {
                    case FWUpdateState.SAFE_DOWNLOAD:
                    case FWUpdateState.SMART_UPDATE:
                    case FWUpdateState.APPLY_FLEX_OPT:
                    case FWUpdateState.CLEAR_WARNING:
                        foreach (DeviceJob job in m_jobs.Values)
                        {
                            CheckJobTimeout(job, now);
                        }
                        if (m_jobs.Count > 0)
                        {
                            progress = m_jobs.Values.Average(j => JobProgress(j));
                        }

                        List<DeviceJob> running = m_jobs.Values.Where(j => !IsDone(j)).ToList();
                        if (running.Count == 0)
                        {
                            bool failed = m_jobs.Values.Any(j => IsError(j.Device.Substate));
                            next = failed ? FWUpdateState.WARNING : FWUpdateState.IDLE;
                            foreach (DeviceJob job in m_jobs.Values)
                            {
                                job.Device.State = next;
                            }
                            m_jobs.Clear();
                        }
                        else if (state == FWUpdateState.SAFE_DOWNLOAD && !running.Any(j => j.Kind == eJob.SAFE))
                        {
                            next = FWUpdateState.SMART_UPDATE;
                        }
                        break;

                    case FWUpdateState.IDLE:
                        if (m_idleError)
                        {
                            m_idleError = false;
                            next = FWUpdateState.WARNING;
                        }
                        break;

                    case FWUpdateState.SRV_MONITOR:
                        List<DeviceDescriptor> monitored = m_deviceList.Where(d => d.State == FWUpdateState.SRV_MONITOR).ToList();
                        if (monitored.Count > 0)
                        {
                            progress = monitored.Average(d => d.Substate == FWUpdateSubstate.R_IDLE ? 100 : d.DownloadPercentage);
                        }
                        if (CanStopMonitor && !monitored.Any(d => d.Substate == FWUpdateSubstate.R_DOWNLOADING || d.Substate == FWUpdateSubstate.R_UPDATING))
                        {
                            foreach (DeviceDescriptor dev in monitored)
                            {
                                dev.State = FWUpdateState.IDLE;
                            }
                            next = FWUpdateState.IDLE;
                        }
                        break;
                }

                if ((m_automaticRefresh && (now - m_lastPolling).TotalMilliseconds >= PollingPeriodMs) || m_singleCycle)
                {
                    m_singleCycle = false;
                    m_lastPolling = now;
                    foreach (DeviceDescriptor dev in m_deviceList.Where(d => d.Polling == ePollingMode.FULL))
                    {
                        SendCommand("GET_STATUS", dev.MacAddr + "|" + dev.IpAddr + "|" + LocalNetworkMac);
                    }
                }

                // The state is set under the lock, so no command can slip in between; the
                // handlers run on this thread and may start the next command.
                if (next != state)
                {
                    SetManagerState(next);
                }
            }

            if (progress >= 0 && progress != m_lastProgress)
            {
                m_lastProgress = progress;
                CommandProgressEvent?.Invoke(progress);
            }
        }

        private void CheckJobTimeout(DeviceJob job, DateTime now)
        {
            if (IsDone(job))
            {
                return;
            }

            double silent = (now - job.LastReport).TotalMilliseconds;
            if (!job.Confirmed && silent >= CommandTimeoutMs)
            {
                if (job.Retries < MaxCommandRetries)
                {
                    job.Retries++;
                    job.Device.WriteLog("No answer: command sent again (" + job.Retries + ")");
                    SendJob(job);
                }
                else
                {
                    job.Device.Substate = FWUpdateSubstate.COMMAND_ERROR;
                    job.Device.StateInfo = "No answer to the command";
                    job.Device.WriteLog("COMMAND_ERROR: no answer", Log.eVerbosity.V_INFO);
                }
            }
            else if (job.Confirmed && silent >= ReportTimeoutMs)
            {
                job.Device.Substate = FWUpdateSubstate.DEVICE_ERROR;
                job.Device.StateInfo = "No report from the device";
                job.Device.WriteLog("DEVICE_ERROR: no report", Log.eVerbosity.V_INFO);
            }
        }

        private static bool IsDone(DeviceJob job)
        {
            FWUpdateSubstate s = job.Device.Substate;
            if (IsError(s))
            {
                return true;
            }
            switch (job.Kind)
            {
                case eJob.FLEX:
                    return s == FWUpdateSubstate.FLEXOPTIONS_COMPLETED;
                case eJob.CANCEL:
                    return s == FWUpdateSubstate.CANCEL_CONFIRMED;
                default:
                    return s == FWUpdateSubstate.UPDATE_COMPLETED;
            }
        }

        private static double JobProgress(DeviceJob job)
        {
            if (IsDone(job))
            {
                return 100;
            }
            switch (job.Device.Substate)
            {
                case FWUpdateSubstate.S_DOWNLOADING:
                case FWUpdateSubstate.DOWNLOADING:
                    return 0.7 * Math.Max(0, Math.Min(100, job.Device.DownloadPercentage));
                case FWUpdateSubstate.S_DOWNLOAD_READY:
                case FWUpdateSubstate.DOWNLOAD_COMPLETED:
                    return 70;
                case FWUpdateSubstate.S_UPDATE_SETTING:
                case FWUpdateSubstate.UPDATE_SETTING:
                case FWUpdateSubstate.UPDATING:
                case FWUpdateSubstate.FLEXOPTIONS_SETTING:
                    return 80;
                case FWUpdateSubstate.REBOOT_SET:
                case FWUpdateSubstate.REBOOTING:
                    return 90;
                default:
                    return 0;
            }
        }
        #endregion

        #region Local capability
        private static void SetFupCaps(string localMac, bool server, bool director)
        {
            try
            {
                SetLocalCap((int)CapabilityType.FIRMWARE_UPGRADE_SERVER, server, localMac);
                SetLocalCap((int)CapabilityType.FIRMWARE_UPGRADE_DIRECTOR, director, localMac);
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        /// <summary>
        /// The PC starts as neither server nor director of the firmware upgrade.
        /// </summary>
        public void FupCapStart(string localMac)
        {
            Utils.LogV("FupCap START");
            SetFupCaps(localMac, false, false);
        }

        /// <summary>
        /// ACTIVE/FULL mode: the PC serves the firmware and directs the update.
        /// </summary>
        public void FupCapActive(string localMac)
        {
            Utils.LogV("FupCap ACTIVE");
            SetFupCaps(localMac, true, true);
        }

        /// <summary>
        /// PASSIVE mode: the remote server directs; the PC only follows.
        /// </summary>
        public void FupCapPassive(string localMac)
        {
            Utils.LogV("FupCap PASSIVE");
            SetFupCaps(localMac, false, false);
        }

        public void FupCapInactive(string localMac)
        {
            Utils.LogV("FupCap INACTIVE");
            SetFupCaps(localMac, false, false);
        }

        public void FupCapStop(string localMac)
        {
            Utils.LogV("FupCap STOP");
            SetFupCaps(localMac, false, false);
        }
        #endregion

        /// <summary>
        /// Stops the engine and the supervisor; the next Instance is a new manager.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
            m_engine.Join(2 * TickMs);
            m_supervisor?.InvokeShutdown();
            lock (m_instanceLock)
            {
                if (m_instance == this)
                {
                    m_instance = null;
                }
            }
        }
    }
}
