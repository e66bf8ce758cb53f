/*
 * Regularly compares the firmware family and version found on the controllers with the latest
 * well-known release for the expected family, and exposes the result as a status plus mismatch and
 * no-mismatch events. init loads the release information and creates a disabled five-minute
 * auto-reset timer. The first server-discovery or UID-available event starts the model once. For
 * non-remote projects, starting waits 90 seconds on server-based systems or 10 otherwise, then
 * waits until at least one device is alive, runs a check and enables the timer. init must
 * therefore run before that delay ends, because the continuation uses mTimer.
 */
using System;
using System.Windows.Forms;

using USharpShared;
using FensaRa.Uptk;
using IITShared;
using Microsoft.VisualBasic.Logging;
using System.Timers;
using System.Threading.Tasks;
using System.Threading;
using IPerFWInfoManager = IITShared.IPerFWInfo.IPerFWInfoManager;

namespace BrinoRex
{
    public class FirmwareModel : IDisposable
    {
        /// <summary>
        /// eNotAvailable is reported for remote projects, and eChecking until a check has seen a
        /// non-empty family.
        /// </summary>
        public enum eFirmwareCheckStatus
        {
            eChecking = 0,
            eMismatch,
            eNoMismatch,
            eNotAvailable,
        };
        private System.Timers.Timer mTimer = null;
        /// <summary>
        /// In milliseconds: 300000 ms is five minutes between periodic checks.
        /// </summary>
        private const double FIRMWARE_CHECK_TIMER_DURATION = 300000;
        /// <summary>
        /// Prevents a timer tick from starting a check while another check is still in
        /// OnTimedEvent.
        /// </summary>
        private bool isRunning = false;
        public bool IsRunning => isRunning;
        public bool NeedsRunningAsap => UPTKManager.Instance.getSystemIdFromCurrentConfig() == 0;
        /// <summary>
        /// This class only ever sets the flag to true, so after the first mismatch UpdateRequired
        /// stays true for the model's lifetime.
        /// </summary>
        private bool firmwareMismatchDetected = false;
        /// <summary>
        /// Taken once in init; later checks compare against it but do not refresh it.
        /// </summary>
        private IPerFWInfoManager.IPerRelease advisedRelease = null;
        public string AdvisedReleaseName => advisedRelease == null ? "" : advisedRelease.displayName;
        public string AdvisedReleaseUPTKVersion => advisedRelease == null ? "" : advisedRelease.uptkVersion;
        public string AdvisedReleaseSCLVersion => advisedRelease == null ? "" : advisedRelease.sclVersion;
        public IPerFWInfoManager.IPerRelease AdvisedRelease => advisedRelease;
        public bool UpdateRequired => firmwareMismatchDetected;
        /// <summary>
        /// With expected family F: "STR_MIXED [?,F]" gives false, and any other text containing
        /// MIXED gives true. Otherwise '?' marks are removed: "?" or "F" give false, while "G"
        /// gives true.
        /// </summary>
        public bool DifferentFamiliesDetected
        {
            get
            {
                string unknown = "STR_MIXED [?," + NorviDorFirmwareUtils.CURRENT_IIT_FAMILY + "]";
                // Unknown controllers mixed with the expected family only
                if (this.mSystemFamily == unknown)
                    return false;

                // check for true mixed controllers
                if (this.mSystemFamily.Contains("MIXED"))
                    return true;

                // Check for mixed with unknown versions
                string temp = this.mSystemFamily.Replace("?", "");
                if (temp != "" && temp != NorviDorFirmwareUtils.CURRENT_IIT_FAMILY)
                    return true;

                // All controllers are either unknown or running the expected firmware family
                return false;
            }
        }
        private string mSystemFamily = "";
        public string CurrentNorviDorVersionOnSystem => mSystemFamily;
        private bool hasRunAtLeastOnce = false;
        public eFirmwareCheckStatus GetFirmwareCheckStatus
        {
            get
            {
                // Project.Instance may be null here, in which case the remote check is skipped.
                if (Projects.Project.Instance != null && Projects.Project.Instance.getProjectSettigs().isRemote)
                    return eFirmwareCheckStatus.eNotAvailable;

                if (!this.hasRunAtLeastOnce)
                {
                    Logger.log("FW Update check hasn't run yet");
                    return eFirmwareCheckStatus.eChecking;
                }
                if (this.firmwareMismatchDetected)
                {
                    Logger.log("Mismatch detected");
                    return eFirmwareCheckStatus.eMismatch;
                }
                Logger.log("No mismatch");
                return eFirmwareCheckStatus.eNoMismatch;
            }
        }

        /// <summary>
        /// Either of the two events can start the model; mStarted ensures only the first one does.
        /// </summary>
        public FirmwareModel()
        {
            this.mStarted = false;

            ConfigurationManager.NorviDorUIDAvailable += ConfigurationManager_NorviDorUIDAvailable;
            UPTKManager.Instance.ServerDiscoveryDone += Instance_ServerDiscoveryDone;
        }
        private bool mStarted = false;
        private void Instance_ServerDiscoveryDone(object sender, UPTKManager.ServerDiscoveryEventArgs e)
        {
            startTheModel();
        }
        private void ConfigurationManager_NorviDorUIDAvailable(object sender, EventArgs e)
        {
            startTheModel();
        }
        private void startTheModel()
        {
            if (!this.mStarted)
            {
                // Set before the remote check, so a remote project is never retried on later
                // events.
                this.mStarted = true;
                if (!Projects.Project.Instance.getProjectSettigs().isRemote)
                {
                    Logger.log("FirmwareModel starts running");

                    // The continuation runs off the calling thread, so these events return
                    // immediately.
                    Task.Delay(((Models.Instance.ModelApplication.getSystemMode()== ApplicationModel.SystemMode.SERVER_BASED_SYSTEM)?90:10) * 1000).ContinueWith(t =>
                    {
                        // wait for at least the server. otherwise all FW check will be bad (e.g. non available)
                        while (Models.Instance.ModelDiagnostic.NumDevicesAlive == 0)
                            Thread.Sleep(1000);

                        // The direct call runs the first check at once rather than five minutes
                        // after the timer is enabled.
                        this.OnTimedEvent(null, null);
                        this.mTimer.Enabled = true;
                    });
                }
                else
                    Logger.log("Firmware check is not available on remote connection!");
            }
        }
        public void init()
        {
            // Both managers are created before the server read and release lookup that depend on
            // them.
            IPerFWInfoManager.create(Application.StartupPath);
            NorviDorFirmwareUtils.create(Global.CURRENT_IIT_FAMILY);

            // read update info from server
            IPerFWInfoManager.Instance.readInfoFromServer();

            advisedRelease = IPerFWInfoManager.Instance.getLatestWellKnownReleaseInfoForFamily(NorviDorFirmwareUtils.CURRENT_IIT_FAMILY);

            // setup timer for periodical check for firware update
            this.mTimer = new System.Timers.Timer(FIRMWARE_CHECK_TIMER_DURATION);
            this.mTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            this.mTimer.AutoReset = true;
            // Left disabled until startTheModel's continuation has run the first check.
            this.mTimer.Enabled = false;
        }

        public delegate void FirmwareMismatchDetectedHandler(object sender, string detectedVerion);
        public event FirmwareMismatchDetectedHandler FirmwareMismatchDetected;
        protected virtual void OnFirmwareMismatchDetected(string version)
        {
            // Invoke the event in a thread-safe way
            this.FirmwareMismatchDetected?.Invoke(this, version);
        }

        public delegate void NoFirmwareMismatchDetectedHandler(object sender);
        public event NoFirmwareMismatchDetectedHandler NoFirmwareMismatchDetected;
        protected virtual void OnNoFirmwareMismatchDetected()
        {
            // Invoke the event in a thread-safe way
            this.NoFirmwareMismatchDetected?.Invoke(this);
        }
        /// <summary>
        /// Each check enumerates devices, then reads the detected family and version name from the
        /// utilities.
        /// </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            if (!isRunning)
            {
                isRunning = true;

                // read current firmware version from devices and update the controls
                bool toolsNotFound = false;
                Logger.log("Enumerating devices...");
                UPTKManager.Instance.enumerateDevices();
                Logger.log("Enumerated.");

                NorviDorFirmwareUtils.Instance.detectNorviDorVersion(ref toolsNotFound);
                this.mSystemFamily = NorviDorFirmwareUtils.Instance.getNorviDorVersion();
                string detectedVersion = NorviDorFirmwareUtils.Instance.getDetectedNorviDorVersionName();

                Logger.log("Detected system family: " + this.mSystemFamily);

                // An empty family leaves hasRunAtLeastOnce false, so the status stays eChecking
                // and no event fires.
                if (this.mSystemFamily != string.Empty)
                {
                    // With a forced upgrade, a mismatch is reported whatever versions were
                    // detected.
                    if (Global.forcedUpgrade)
                    {
                        Logger.log("FirmwareModel detected a mismatch in firware versions! (FORCED)");
                        this.firmwareMismatchDetected = true;
                        this.hasRunAtLeastOnce = true;
                        OnFirmwareMismatchDetected(AdvisedReleaseName);

                    }
                    else
                    {
                        this.hasRunAtLeastOnce = true;
                        // If no version is available for the family, no event fires, though the
                        // check still counts as run.
                        if (NorviDorFirmwareUtils.Instance.versionForFamilyAvailable(NorviDorFirmwareUtils.CURRENT_IIT_FAMILY))
                        {
                            Logger.log("Version available on UAS for :" + NorviDorFirmwareUtils.CURRENT_IIT_FAMILY);
                            // Compared against the localized unknown text; such a system is
                            // deliberately treated as no mismatch.
                            if (this.mSystemFamily == T.getText("STR_UNKNOWN"))
                            {
                                Logger.log("FirmwareModel detected a completely unknown NorviDor version. The user may be making strange things but let him go on.");
                                OnNoFirmwareMismatchDetected();
                            }
                            else if (this.mSystemFamily != NorviDorFirmwareUtils.CURRENT_IIT_FAMILY)
                            {
                                Logger.log("FirmwareModel detected a mismatch in firware versions! " + DifferentFamiliesDetected);
                                this.firmwareMismatchDetected = true;
                                OnFirmwareMismatchDetected(AdvisedReleaseName);
                            }
                            else if (AdvisedReleaseName != detectedVersion)
                            {
                                Logger.log("FirmwareModel detected a new available firware version: " + AdvisedReleaseName + " while on system runs " + detectedVersion);
                                this.firmwareMismatchDetected = true;
                                OnFirmwareMismatchDetected(AdvisedReleaseName);
                            }
                            else
                                OnNoFirmwareMismatchDetected();
                        }
                    }
                }
                else
                    Logger.log("FirmwareModel detected empty NorviDor Version. Maybe it's too early...");
            }
            isRunning = false;
        }

        public void Dispose()
        {
            Logger.log("Firmware Model disposed.");
            // Stopped before disposal so no further Elapsed checks are started; init must have
            // created the timer.
            mTimer.Stop();
            mTimer.Dispose();
	    }
    }
}
