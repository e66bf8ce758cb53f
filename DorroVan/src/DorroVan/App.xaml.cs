/*
 * Starts and shuts down an updater desktop app that accepts an update request only when it carries
 * valid startup parameters. At startup it sets up logging, reads the parameters from the file
 * named by the first command-line argument, loads the string resources for the requested language
 * and shows a splash screen. It then checks authorization, the single running instance, folders,
 * firewall rules, conflicting processes and busy ports before it starts the FTP and TFTP servers,
 * initialises UPTK and opens one of two main windows. Any failure is turned into an exception and
 * shown to the user. On exit it reverses this work only if startup got past the authorization and
 * instance checks, then may run a relaunch command.
 */
using DorroVan.FileTransfer;
using DorroVan.VillaKit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SelroVia;
using UPTK_Extension;
using USharpShared;
using WindowsFirewallHelper;

namespace DorroVan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Named mutex created by CheckDuplicatedInstance and held for the whole run, so a second
        /// instance fails its non-blocking wait; it is released in OnApplicationExit.
        /// </summary>
        private Mutex appSingleton;

        /// <summary>
        /// Cache for TOOL_VERSION; empty means the version has not been read yet.
        /// </summary>
        private static string m_tool_version = string.Empty;

        public static string DataFolder
        {
            get { return Utils.ApplicationDataPath; }
        }

        public static string LogFolder
        {
            get { return Path.Combine(DataFolder, "Log"); }
        }

        public static string TempFolder
        {
            get { return Path.Combine(DataFolder, "Tmp"); }
        }

        public static string UptkFolder
        {
            get { return Path.Combine(DataFolder, "UPTK"); }
        }


        /// <summary>
        /// Becomes true only after authorization and the duplicate-instance check pass, so an
        /// instance refused at those steps does not stop servers or delete shared folders on exit.
        /// </summary>
        private static bool CleanupOnExit { get; set; } = false;
        /// <summary>
        /// Chooses which relaunch command runs on exit: the successful-update command when true,
        /// the plain relaunch command otherwise.
        /// </summary>
        public static bool SystemUpdated { get; set; } = false;

        private SplashScreen m_splashScreen;

        /// <summary>
        /// Fixed registry path for settings; unlike SetupRegistryKey, it does not depend on the
        /// assembly GUID.
        /// </summary>
        public static string SettingRegistryKey { get { return @"SOFTWARE\Belbedex\NorvidorUpdater"; } }
        public static string SetupRegistryKey
        {
            get
            {
                // The GUID from the entry assembly's GuidAttribute is appended in braces; if the
                // assembly has none, First() throws and the key ends in "unknownGUID}" instead.
                string setupRegistryKey = @"SOFTWARE\Belbedex\{";
                try
                {
                    GuidAttribute attribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), true).First() as GuidAttribute;
                    setupRegistryKey += attribute.Value + "}";
                }
                catch
                { setupRegistryKey += "unknownGUID}"; }

                return setupRegistryKey;
            }
        }

        /// <summary>
        /// Replaces every firewall rule whose name starts with the shared prefix with one fresh
        /// inbound rule and one fresh outbound rule for this executable. Returns true only if all
        /// old rules were removed and exactly two prefixed rules exist afterwards. A failure at
        /// either stage is logged and a firewall alert is shown, and the method carries on.
        /// </summary>
        private bool SetFirewallRules()
        {
            bool ret = false;
            string ruleRootName = "Belbedex NorvidorUpdater ";
            ICollection<IFirewallRule> fwRules = FirewallManager.Instance.Rules;
            try
            {
                // ToArray copies the matches first, so removing rules does not change the sequence
                // while it is being walked.
                foreach (IFirewallRule fwRuleToCancel in fwRules.Where(x => x.Name.StartsWith(ruleRootName)).ToArray())
                {
                    FirewallManager.Instance.Rules.Remove(fwRuleToCancel);
                }
                // New rules are added only if no rule with the prefix is left; otherwise the
                // method returns false without adding any.
                ret = !fwRules.Any(x => x.Name.StartsWith(ruleRootName));
            }
            catch
            {
                Utils.LogV($"Failed to remove old firewall rules: The app could not run properly.");
                var messageBox = new CustomMessageBox(null, true);
                messageBox.ShowFirewallAlert();
            }
            bool result = false;
            if (ret)
            {
                try
                {
                    // The rules apply to the Domain, Private and Public profiles together, so they
                    // hold on any network type.
                    var app = FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public;
                    var appPath = Assembly.GetExecutingAssembly().Location;
                    var appOutRule = FirewallManager.Instance.CreateApplicationRule(app, ruleRootName + @"Rule (Outbound)", FirewallAction.Allow, appPath);
                    appOutRule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(appOutRule);
                    var appRule = FirewallManager.Instance.CreateApplicationRule(app, ruleRootName + @"Rule (Inbound)", FirewallAction.Allow, appPath);
                    appRule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(appRule);
                }
                catch
                {
                    Utils.LogV($"Failed to set firewall rules: The app could not run properly.");
                    var messageBox = new CustomMessageBox(null, true);
                    messageBox.ShowFirewallAlert();
                }

                // A count of exactly two means both new rules were added and nothing else with the
                // prefix remains.
                result = (fwRules.Count(x => x.Name.StartsWith(ruleRootName)) == 2);
            }
            // Both flags are plain bools, so the non-short-circuit & gives the same result as &&.
            return ret & result;
        }

        public static string TOOL_VERSION
        {
            get
            {
                // The version is read once from the file's ProductVersion and cached. An empty
                // ProductVersion leaves the cache empty, so the file is read again on the next
                // call.
                if (string.IsNullOrEmpty(m_tool_version))
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    m_tool_version = fileVersionInfo.ProductVersion;
                }

                return m_tool_version;
            }
        }

        /// <summary>
        /// Picks a pair of string dictionaries, one from Resources and one from VillaKit, by the
        /// culture's two-letter language code and merges both into the application resources.
        /// Unlisted languages fall back to the default files. For example, an empty culture name
        /// gives the invariant culture, whose code "iv" matches no case, so the default
        /// Strings.xaml pair is loaded.
        /// </summary>
        private void SetLanguageDictionary(CultureInfo cultureInfo)
        {
            ResourceDictionary dict = new ResourceDictionary();
            ResourceDictionary dict2 = new ResourceDictionary();
            switch (cultureInfo.TwoLetterISOLanguageName)
            {
                case "cs":
                    dict.Source = new Uri("Resources/Strings.cs.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.cs.xaml", UriKind.Relative);
                    break;
                case "de":
                    dict.Source = new Uri("Resources/Strings.de.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.de.xaml", UriKind.Relative);
                    break;
                case "es":
                    dict.Source = new Uri("Resources/Strings.es.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.es.xaml", UriKind.Relative);
                    break;
                case "fr":
                    dict.Source = new Uri("Resources/Strings.fr.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.fr.xaml", UriKind.Relative);
                    break;
                case "he":
                    dict.Source = new Uri("Resources/Strings.he.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.he.xaml", UriKind.Relative);
                    break;
                case "it":
                    dict.Source = new Uri("Resources/Strings.it.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.it.xaml", UriKind.Relative);
                    break;
                case "nl":
                    dict.Source = new Uri("Resources/Strings.nl.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.nl.xaml", UriKind.Relative);
                    break;
                case "pl":
                    dict.Source = new Uri("Resources/Strings.pl.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.pl.xaml", UriKind.Relative);
                    break;
                case "pt":
                    dict.Source = new Uri("Resources/Strings.pt.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.pt.xaml", UriKind.Relative);
                    break;
                case "ru":
                    dict.Source = new Uri("Resources/Strings.ru.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.ru.xaml", UriKind.Relative);
                    break;
                case "sl":
                    dict.Source = new Uri("Resources/Strings.sl.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.sl.xaml", UriKind.Relative);
                    break;
                case "tr":
                    dict.Source = new Uri("Resources/Strings.tr.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.tr.xaml", UriKind.Relative);
                    break;
                case "zh":
                    // Chinese is split by region: HK and TW get their own files, and every other
                    // region uses zh-CN.
                    RegionInfo regionInfo = new RegionInfo(cultureInfo.Name);
                    if (regionInfo.TwoLetterISORegionName == "HK")
                    {
                        dict.Source = new Uri("Resources/Strings.zh-HK.xaml", UriKind.Relative);
                        dict2.Source = new Uri("VillaKit/Strings.zh-HK.xaml", UriKind.Relative);
                    }
                    else if (regionInfo.TwoLetterISORegionName == "TW")
                    {
                        dict.Source = new Uri("Resources/Strings.zh-TW.xaml", UriKind.Relative);
                        dict2.Source = new Uri("VillaKit/Strings.zh-TW.xaml", UriKind.Relative);
                    }
                    else
                    {
                        dict.Source = new Uri("Resources/Strings.zh-CN.xaml", UriKind.Relative);
                        dict2.Source = new Uri("VillaKit/Strings.zh-CN.xaml", UriKind.Relative);
                    }
                    break;
                default:
                    dict.Source = new Uri("Resources/Strings.xaml", UriKind.Relative);
                    dict2.Source = new Uri("VillaKit/Strings.xaml", UriKind.Relative);
                    break;
            }
            // Both dictionaries are added after any that are already merged, so their keys take
            // precedence over earlier entries with the same name.
            this.Resources.MergedDictionaries.Add(dict);
            this.Resources.MergedDictionaries.Add(dict2);
        }

        /// <summary>
        /// Builds an error code from the startup parameters and throws if it is not zero. Up to
        /// three expiration-time checks are tried, 500 ms apart, and failing all three sets code 1.
        /// Each failed format or version check then ORs in its own bit. For example, a version
        /// mismatch (0x4) plus a bad language (0x20) gives 36, and "{0}" in the UnauthorizedUpdate
        /// text is replaced with "36".
        /// </summary>
        private async Task CheckUpdateAuthorization(bool testLogs)
        {
            int errorCode = 0;
            try
            {
                if (STARTUP_PARAM != null)
                {
                    Utils.LogV("Verifying Update Authorization");

                    int retry = 0;
                    // The loop ends on the first successful time check, or when errorCode becomes
                    // 1 after the third failure.
                    while (retry < 3 && errorCode == 0)
                    {
                        var getTimeResult = await STARTUP_PARAM.CheckExpirationTime();
                        if (testLogs)
                            Utils.LogV($"Check ExpirationTime <{STARTUP_PARAM.ExpirationTime}> versus time <{getTimeResult.Item2}> from server: {STARTUP_PARAM.HtpDateServer}");
                        if (getTimeResult.Item1)
                        {
                            break;
                        }
                        else
                        {
                            await Task.Delay(500);
                            // Pre-increment means the third failed attempt makes retry equal 3 and
                            // sets errorCode, which also ends the loop.
                            if (++retry == 3)
                                errorCode = 1;
                        }
                    }

                    if (testLogs)
                        Utils.LogV("Check IupgVersion <" + STARTUP_PARAM.IupgVersion + ">");
                    errorCode |= UpdaterParams.CheckFormatIupgVersion(STARTUP_PARAM.IupgVersion) ? 0 : 0x2;
                    // The requested version must match this executable's ProductVersion exactly,
                    // as read by TOOL_VERSION.
                    errorCode |= STARTUP_PARAM.IupgVersion.Equals(TOOL_VERSION) ? 0 : 0x4;

                    if (testLogs)
                        Utils.LogV("Check MupVersion <" + STARTUP_PARAM.MupVersion + ">");
                    errorCode |= UpdaterParams.CheckFormatMupVersion(STARTUP_PARAM.MupVersion) ? 0 : 0x8;

                    if (testLogs)
                        Utils.LogV("Check MacInterface <" + STARTUP_PARAM.MacInterface + ">");
                    errorCode |= UpdaterParams.CheckFormatMacInterface(STARTUP_PARAM.MacInterface) ? 0 : 0x10;

                    if (testLogs)
                        Utils.LogV("Check Language <" + STARTUP_PARAM.Language + ">");
                    errorCode |= UpdaterParams.CheckFormatLanguage(STARTUP_PARAM.Language) ? 0 : 0x20;

                    if (testLogs)
                        Utils.LogV("Check CloudEnvironment <" + STARTUP_PARAM.CloudEnvironment + ">");
                    errorCode |= UpdaterParams.CheckFormatCloudEnviroment(STARTUP_PARAM.CloudEnvironment) ? 0 : 0x40;

                    if(testLogs)
                        Utils.LogV("CloudRegion <" + STARTUP_PARAM.CloudRegion + ">");
                    // Starting from 2.0.1: WS can send cloud region to Updater, but it is not used

                    if (testLogs)
                        Utils.LogV("RelaunchCommand <" + STARTUP_PARAM.RelaunchCommand + ">");

                    if (testLogs)
                        Utils.LogV("SuccessfulUpdateRelaunchCommand <" + STARTUP_PARAM.SuccessfulUpdateRelaunchCommand + ">");
                }
                else
                {
                    // With no parameters the code is -1, and any exception raised during the
                    // checks gives -2. Both produce the unauthorized message.
                    errorCode = -1;
                }
            }
            catch
            {
                errorCode = -2;
            }

            if (errorCode != 0)
            {
                throw new ApplicationException((Current.Resources["UnauthorizedUpdate"].ToString()).Replace("{0}", errorCode.ToString()));
            }
            Utils.LogV("Update authorization: Verified");
        }

        private void CheckDuplicatedInstance()
        {
            // WaitOne(0) does not block. If another instance already owns the mutex, this one
            // throws the DuplicatedInstance message at once.
            appSingleton = new Mutex(false, "FwUpgradeFrontend_UniqueAppId");
            if (!appSingleton.WaitOne(0, false))
            {
                throw new ApplicationException(Current.Resources["DuplicatedInstance"].ToString());
            }
        }
        /// <summary>
        /// Walks the running processes and returns an index into processName for the first process
        /// whose lowercased name contains any listed name, or -1 if none does. Every name is tested
        /// against that process, so the last matching index wins. For example, a process named
        /// "uptktools" matches "UPTKTools" at index 4.
        /// </summary>
        public int IsProcessOpen(List<string> processName)
        {
            int index = -1;
            foreach (Process clsProcess in Process.GetProcesses())
            {
                var clsPloweredName = clsProcess.ProcessName.ToLower();;
                for (int i = 0; i < processName.Count; i ++)
                {
                    if (clsPloweredName.Contains(processName[i].ToLower()))
                    {
                        index = i;
                    }
                }
                if (index >= 0)
                    break;
            }
            return index;
        }

        [SecurityCritical]    // güvenlik açısından kritik
        public bool CloseProcess(string processName)
        {
            var retVal = true;
            Process process = Process.GetProcesses().FirstOrDefault(x => x.ProcessName.ToLower().Contains(processName.ToLower()));
            if(process != null)
            {
                try
                {
                    process.CloseMainWindow();
                    if(!process.WaitForExit(500))
                    {
                        process.Kill();
                        // Gives the process half a second to go away after Kill, since the caller
                        // checks the process list again soon after.
                        Thread.Sleep(500);
                    }
                    retVal = true;
                }
                catch (Exception ex)
                {
                    // log errors
                    retVal = false;
                    Console.Out.Write($"Kill Process exception: '{ex.Message}'\n");
                }
                finally
                {
                    if(retVal == true)
                        Console.Out.Write($"Process '{processName}' closed\n");
                    else
                        Console.Out.Write($"ERROR: Process '{processName}' not closed\n");					
                }
            }
            return retVal;
        }

        /// <summary>
        /// Repeats until none of the listed processes is running. Each time it asks the user to
        /// confirm closing the conflicting process, and a refusal throws an exception with an empty
        /// message, which the startup handler treats as a silent shutdown.
        /// </summary>
        private async Task CheckRunningUptkProcesses()
        {
            var processName = (new string[]{  "MaxForPC",  "SwitchBoard",  "UPTKConnection",  "NORVIDORTools",  "UPTKTools",  "IITLauncher",  "NORVIDOR Installer Tools",  "NorviDorServiceTools"  }).ToList();
            int index = IsProcessOpen(processName);
            while(index >= 0)
            {
                var retVal = new CustomMessageBox(null, true);
                if (MessageBoxResult.OK == retVal.ShowProcessConflict(processName[index]))
                {
                    // The first two names in the list are closed first, followed by a 4-second
                    // wait. The index is then moved to 2, so UPTKConnection is also closed.
                    // CloseProcess returns true if that one is not running.
                    if(index < 2)
                    {
                        if (!CloseProcess(processName[index]))
                        {
                            throw new ApplicationException(Current.Resources["CloseProcessFailed"].ToString());
                        }
                        await Task.Delay(4000);
                        index = 2;
                    }
                    if (!CloseProcess(processName[index]))
                    {
                        throw new ApplicationException(Current.Resources["CloseProcessFailed"].ToString());
                    }
                }
                else
                {
                    throw new ApplicationException(string.Empty);
                }
                // The process list is scanned again after each close, because closing one process
                // may leave others from the list still running.
                index = IsProcessOpen(processName);
            }
        }

        /// <summary>
        /// Reports a port as busy when a TCP listener uses it or a connection other than one in
        /// TIME_WAIT has it as its local port. Returns true when all ports are free. When lastCheck
        /// is set and any port is busy, it throws instead, naming the ports as a comma-separated
        /// list such as "13451, 13453".
        /// </summary>
        private bool CheckBusyPorts(bool lastCheck)
        {
            List<int> dedalusPorts = new List<int>();
            dedalusPorts.Add(FtpInformation.GetLocalServerPort(FtpInformation.ProtocolType.tftp));  // TFTP Server
            dedalusPorts.Add(13451);    // UPTK MX
            dedalusPorts.Add(13452);    // UPTK SB
            dedalusPorts.Add(13453);    // UPTK CONN
            dedalusPorts.Add(13454);    // UPTK IITL
            dedalusPorts.Add(13455);    // UPTK IPERTOOL
            dedalusPorts.Add(13456);    // UPTK MIF
            dedalusPorts.Add(13457);    // UPTK UTOOL
            dedalusPorts.Add(13458);    // UPTK IPER SERV TOOL
            dedalusPorts.Add(13459);    // UPTK REMOTE RECORDING
            dedalusPorts.Add(13460);    // UPTK WS RFU
            dedalusPorts.Add(13461);    // UPTK INSTALL TOOL

            var properties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnInfoArray = properties.GetActiveTcpConnections();
            var tcpListenInfoArray = properties.GetActiveTcpListeners();
            List<int> busyPorts = new List<int>();
            foreach (var p in dedalusPorts)
            {
                bool busy = false;
                foreach (var info in tcpListenInfoArray)
                {
                    if(info.Port == p)
                    {
                        busyPorts.Add(p);
                        busy = true;
                        break;
                    }
                }
                if(!busy)
                {
                    foreach (var info in tcpConnInfoArray)
                    {
                        // Connections in TIME_WAIT are ignored because they are only waiting to
                        // close.
                        if (info.State != TcpState.TimeWait && info.LocalEndPoint.Port == p)
                        {
                            busyPorts.Add(p);
                            busy = true;
                            break;
                        }
                    }
                }
            }

            if (lastCheck && busyPorts.Count != 0)
            {
                throw new ApplicationException(Current.Resources["BusyPorts"].ToString().Replace("{0}", String.Join(", ", busyPorts)));
            }
            return busyPorts.Count == 0;
        }

        /// <summary>
        /// Moves the FTP server port on until it is free, checking against one snapshot of
        /// listeners and connections taken before the loop. The first configured port plus up to 19
        /// replacements from ChangeFtpPort are tried, and if the last one is still taken its number
        /// is reported as busy.
        /// </summary>
        private void CheckAndSetFtpPort()
        {
            // check file transfer port
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnInfoArray = properties.GetActiveTcpConnections();
            var tcpListenInfoArray = properties.GetActiveTcpListeners();
            int checking = DorroVan.FileTransfer.FtpInformation.GetLocalServerPort(DorroVan.FileTransfer.FtpInformation.ProtocolType.ftp);
            bool anotherError = tcpConnInfoArray.Any(t => t.LocalEndPoint.Port == checking) || tcpListenInfoArray.Any(l => l.Port == checking);
            int ctrlCounter = 0;
            // The pre-increment stops the loop after the 19th replacement, when ctrlCounter
            // reaches 20.
            while (anotherError && ++ctrlCounter < 20)
            {
                checking = DorroVan.FileTransfer.FtpInformation.ChangeFtpPort(false, true);
                anotherError = tcpConnInfoArray.Any(t => t.LocalEndPoint.Port == checking) || tcpListenInfoArray.Any(l => l.Port == checking);
            }
            if (anotherError)
            {
                throw new ApplicationException(Current.Resources["BusyPorts"].ToString().Replace("{0}", checking.ToString()));
            }
        }
        /// <summary>
        /// Each server's store folder is created if missing before the server starts on its
        /// configured port. The FTP port used here is whatever CheckAndSetFtpPort settled on.
        /// </summary>
        private void StartServers()
        {
            // start ftp server
            string ftpStorePath = FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.ftp);
            if (!Directory.Exists(ftpStorePath))
            {
                Directory.CreateDirectory(ftpStorePath);
            }
            DorroVan.FileTransfer.Agent.StartFtpServer(DorroVan.FileTransfer.FtpInformation.GetLocalServerPort(DorroVan.FileTransfer.FtpInformation.ProtocolType.ftp), ftpStorePath);
            // start tftp server
            FtpInformation.ProtocolType protocolType = FtpInformation.ProtocolType.tftp;
            string tftpStorePath = FtpInformation.GetLocalServerPath(protocolType);
            if (!Directory.Exists(tftpStorePath))
            {
                Directory.CreateDirectory(tftpStorePath);
            }
            DorroVan.FileTransfer.Agent.StartTftpServer(DorroVan.FileTransfer.FtpInformation.GetLocalServerPort(protocolType), tftpStorePath, false);
        }

        public static UpdaterParams STARTUP_PARAM
        { get ; private set; }

        /// <summary>
        /// The order matters. Logging starts first so every later step can log, and the language
        /// dictionary is loaded before any message text is read from resources. CleanupOnExit is
        /// set only after authorization and the instance check, so a refused run leaves everything
        /// alone. Ports are checked only after conflicting processes are closed, because those
        /// processes may hold the ports.
        /// </summary>
        private async void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            try
            {
                var logLimits = Utils.Logger;
                // Logs are rotated, keeping the 12 most recent files.
                logLimits.PreservedRecentFiles = 12;
                logLimits.MaxLogfileSize = 15;   // 15MB
                Utils.Logger.Start(LogFolder);

                // Hard-coded to false, so the detailed parameter logging in this method and in
                // CheckUpdateAuthorization is skipped.
                bool testLogs = false;

                string[] args = Environment.GetCommandLineArgs();
                if (args.Length >= 2)
                {
                    if(testLogs)
                        Utils.LogV("StartOptions: " + args[1]);
                    // Only the first argument after the executable path is read, as the path of
                    // the packed parameter file; further arguments are ignored.
                    STARTUP_PARAM = UpdaterInterchange.UnPackFromFile(args[1]);
                }
                // Without parameters the default dictionary holds the texts of the refusal.
                SetLanguageDictionary(new CultureInfo(STARTUP_PARAM?.Language ?? string.Empty));

                // The splash screen stays up during all the checks below and is closed in the
                // finally block, whether startup succeeds or fails.
                m_splashScreen = new SplashScreen();
                m_splashScreen.Show();
                m_splashScreen.Activate();

                await CheckUpdateAuthorization(testLogs);

                CheckDuplicatedInstance();

                // prepare folder
                CleanupOnExit = true;
                if (!Directory.Exists(LogFolder))
                {
                    Directory.CreateDirectory(LogFolder);
                }
                if (!Directory.Exists(UptkFolder))
                {
                    Directory.CreateDirectory(UptkFolder);
                }
                if (!Directory.Exists(TempFolder))
                {
                    Directory.CreateDirectory(TempFolder);
                }

                // add firewalls rules
                SetFirewallRules();

                // close processes
                await CheckRunningUptkProcesses();

                // The countdown makes only the third call a last check. The first two calls return
                // false and wait 2 seconds, and the third throws if ports are still busy, so the
                // maximum wait is about 4 seconds.
                int retry = 3;
                while (!CheckBusyPorts(--retry == 0))
                {
                    await Task.Delay(2000);
                }

                CheckAndSetFtpPort();

                // Sets the runtime data level from the cloud environment parameter before the
                // servers start and UPTK is initialised.
                Utils.SetCurrentRuntimeDataLevel(STARTUP_PARAM.CloudEnvironment.ToRuntimeDataLevel());

                // start servers httpftp & tftp
                StartServers();

                UPTK_Extension.UPTK_Extension_Wrapper.InitUptk();

                // Sets a thread execution state for the rest of the run; the exit handler passes a
                // different value.
                Utils.SetThreadExecutionState(0x80000041u);

                Utils.LogN("Current runtime level: " + (Utils.GetCurrentRuntimeDataLevel()).GetValue());
                // The simplified-mode flag from the parameters decides which window becomes the
                // main window.
                if (STARTUP_PARAM.UseSimplifiedMode)
                {
                    Utils.LogV("<Working as VillaKit-Updater>");
                    MainWindow = new UpdaterWnd();
                }
                else
                {
                    Utils.LogV("<Working as Norvidor-Updater>");
                    MainWindow = new MainWindow();
                }
                MainWindow.Show();
                MainWindow.Activate();
            }
            catch (Exception ex)
            {
                // An empty message comes from the user refusing to close a conflicting process,
                // and that case exits without an error box. Any other failure is logged and its
                // message is shown.
                if (string.IsNullOrEmpty(ex.Message))
                {
                    Shutdown();
                }
                else
                {
                    Utils.LogException(ex);
                    var mbox = new CustomMessageBox(null, true);
                    mbox.ShowError(ex.Message);
                }
            }
            finally
            {
                CloseSplashScreen();
            }
        }

        /// <summary>
        /// Closes the splash screen and clears the reference, so later calls do nothing.
        /// </summary>
        internal void CloseSplashScreen()
        {
            if (m_splashScreen != null)
            {
                m_splashScreen.Close();
                m_splashScreen = null;
            }
        }

        /// <summary>
        /// Deletes the files directly inside the FTP store one by one, ignoring files that cannot
        /// be deleted. With deleteRoot it also removes the folder itself. That non-recursive delete
        /// fails if anything is still inside, and the outer catch only logs the failure. Does
        /// nothing unless CleanupOnExit is set.
        /// </summary>
        public static void ClearFtpStore(bool deleteRoot = false)
        {
            try
            {
                if (CleanupOnExit)
                {
                    string ftpStorePath = FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.ftp);
                    if (Directory.Exists(ftpStorePath))
                    {
                        foreach (var item in Directory.EnumerateFiles(ftpStorePath))
                        {
                            try
                            {
                                File.Delete(item);
                            }
                            catch { }
                        }
                        if(deleteRoot)
                        {
                            Directory.Delete(ftpStorePath);
                        }
                    }
                }
            }
            catch
            {
                Utils.LogV($"FTP data clean failed");
            }
        }
        /// <summary>
        /// Same as ClearFtpStore, but for the TFTP store folder.
        /// </summary>
        public static void ClearTftpStore(bool deleteRoot = false)
        {
            try
            {
                if (CleanupOnExit)
                {
                    string tftpStorePath = FtpInformation.GetLocalServerPath(FtpInformation.ProtocolType.tftp);
                    if (Directory.Exists(tftpStorePath))
                    {
                        foreach (var item in Directory.EnumerateFiles(tftpStorePath))
                        {
                            try
                            {
                                File.Delete(item);
                            }
                            catch { }
                        }
                        if(deleteRoot)
                        {
                            Directory.Delete(tftpStorePath);
                        }
                    }
                }
            }
            catch
            {
                Utils.LogV($"TFTP data clean failed");
            }
        }
        /// <summary>
        /// Both servers are stopped before their stores are cleared, so they no longer use the
        /// files being deleted.
        /// </summary>
        public static void StopServers()
        {
            if (CleanupOnExit)
            {
                // stop ftp server
                Agent.StopFtpServer();
                // stop tftp server
                Agent.StopTftpServer();

                ClearFtpStore(true);
                ClearTftpStore(true);
            }
        }
        /// <summary>
        /// Stops the servers, clears the stores and recursively deletes the temp folder, but only
        /// when startup reached CleanupOnExit. UPTK is then shut down. Finally the mutex is
        /// released, the relaunch command runs and the logger stops. Exceptions are swallowed, so a
        /// failure in one block does not prevent the next.
        /// </summary>
        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            try
            {
                if(CleanupOnExit)
                {
                    StopServers();

                    Utils.SetThreadExecutionState(0x80000000u);
                    Directory.Delete(TempFolder, true);
                }
            }
            catch { }

            SafeShutdownUPTK();

            try
            {
                appSingleton?.Close();
                // STARTUP_PARAM may be null when no parameter file was given; the null-conditional
                // operators then pass null, and RelaunchCommand does nothing.
                RelaunchCommand((SystemUpdated ? STARTUP_PARAM?.SuccessfulUpdateRelaunchCommand : STARTUP_PARAM?.RelaunchCommand));

                Utils.Logger.Stop();
            }
            catch { }
        }

        /// <summary>
        /// Runs the UPTK shutdown on a worker task and waits at most 8 seconds for it. WaitAny
        /// returns 1 when the delay finishes first, and that is logged as a failed shutdown.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        private void SafeShutdownUPTK()
        {
            try
            {
                var t = Task.Run(() =>    // thread instead of Task.Run(()...) sometimes doesn't set IsBackground property to true
                {
                    UPTK_Extension.UPTK_Extension_Wrapper.ShutdownUPTK();
                    Utils.LogV($"Shutdown UPTK completed");
                });
                var index = Task.WaitAny(t, Task.Delay(8000)); // close after timeout in case of not responding UPTK lib
                if (index != 0)
                {
                    Utils.LogV($"Shutdown UPTK failed");
                }
                t.Dispose();
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
            }
        }
        /// <summary>
        /// Runs the command through cmd.exe with /C, which closes the shell after the command, in a
        /// hidden window and without shell execute. "/C " is added only if missing, so "start
        /// app.exe" becomes "/C start app.exe" and "/C start app.exe" stays as it is.
        /// </summary>
        private static void RelaunchCommand(string exitAction)
        {
            try
            {
                if (!string.IsNullOrEmpty(exitAction))
                {
                    // Disposing the Process object after Start releases only its handle; the
                    // started shell keeps running.
                    using (Process process = new Process())
                    {
                        // NOTE: cannot use /K, otherwise close Updater
                        process.StartInfo.FileName = "cmd.exe";
                        process.StartInfo.Arguments = (exitAction.StartsWith("/C ") ? exitAction : ("/C " + exitAction));
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.UseShellExecute = false;
                        process.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
            }
        }
    }
}
