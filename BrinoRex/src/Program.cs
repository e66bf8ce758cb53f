/*
 * Starts the desktop application by loading settings and translations, then applying the key=value
 * command-line switches. It points the cloud HTTP client at a host pair, taken either from a
 * switch or from the run level, and calls Global.Exit when conflicting tools or busy UPTK ports
 * are found. Order matters: the language and run-level switches are read before the client base
 * and the logger are configured, because both read the globals those switches set. Restart turns
 * the current globals back into the same switches, so the relaunched process starts with identical
 * settings.
 */
using IITShared;
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using BrinoRex;
using System.Security.Cryptography;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ZalneTro;
using BrinoRex.Projects;
using System.Reflection.Emit;
using Newtonsoft.Json;
using USharpShared;
using Microsoft.Win32;
using System.Xml.XPath;
using FensaRa.Uptk;
using FendaTia.BelbedexHttp;
using FensaRa;
using System.IO.Compression;

namespace BrinoRex
{
	static class Program
	{
		public static bool ULTRADEBUG = false;

        /// <summary>
        /// Passed to each of the setBelbedexHttpClientBase calls in Main, whichever branch chooses
        /// the hosts.
        /// </summary>
        private const string APIKEY = "YOUR_API_KEY";

        [STAThread]
		static void Main(string[] args)
		{
	    // Settings must be initialised first, because the cloudRegion lookups and the runLevel
	    // writes below go through SettingsManager.
	    SharedGlobal.SettingsManager.InitializeAppSettings(Properties.Settings.Default);

			// Initialize language settings
			SharedGlobal.languageSet = 1;

			// Each library loads its own translations before setLanguage applies the current
			// culture, so the text from every assembly follows the chosen language.
			USharpShared.ResourceStringLoader.LoadTranslations();
			ZalneTro.ResourceStringLoader.LoadTranslations();
			FendaTia.ResourceStringLoader.LoadTranslations();
			ResourceStringLoader.LoadTranslations();

			SharedGlobal.setLanguage(SharedGlobal.getCurrentLanguage().cultureInfo);

			bool urmetCloudInitialized = false;
			// Verifica se ci sono argomenti passati al programma
			if (args.Length > 0)
			{
				// Switches are applied in the order given, so a later switch with the same key
				// overrides an earlier one, and unknown keys are ignored.
				foreach (string arg in args)
				{
					// Verifica se questo argomento è specificato
					string[] args_ = arg.Split('=');
					// Only a switch that splits into exactly two parts is used, so "lang=it-IT" is
					// accepted but a bare word or a value containing another '=' is skipped.
					if (args_.Length == 2)
					{
						if (args_[0] == "lang")
						{
							var lang = new CultureInfo(args_[1]);
							if (lang != null)
							{
								SharedGlobal.setLanguage(lang);
							}
						} else if (args_[0] == "runLevel")
						{
							Global.setRunLevel(args_[1]);
						}
						else if (args_[0] == "urmetCloud")
						{
							// Configure the cloud hosts
							int cloudRegion = SharedGlobal.SettingsManager.GetAppSetting("cloudRegion", 0);
							BelbedexHttpClient.setBelbedexHttpClientBase(new string[] { args_[1], args_[1].Replace("www.", "").Replace(".com", ".cn").Replace("ucloud", "cloud") }, cloudRegion, APIKEY);
							urmetCloudInitialized = true;
						}
						else if (args_[0] == "forcedUpgrade")
						{
							// Only the values "1" and "0" change the flag; any other value leaves
							// its existing value, and the same rule holds for the switches below.
							if (args_[1] == "1")
							{
								Global.forcedUpgrade = true;
							}
							else if (args_[1] == "0")
							{
								Global.forcedUpgrade = false;
							}
						}
						else if (args_[0] == "noUPTKCheck")
						{
							if (args_[1] == "1")
							{
								Global.UPTKCheckDisabled = true;
							}
							else if (args_[1] == "0")
							{
								Global.UPTKCheckDisabled = false;
							}
						}
						else if (args_[0] == "forceLogs")
						{
							if (args_[1] == "1")
							{
								Global.forceLogs = true;
							}
							else if (args_[1] == "0")
							{
								Global.forceLogs = false;
							}
						}
						else if (args_[0] == "debugMode" || args_[0] == "debugEnabled")
						{
							if (args_[1] == "1")
							{
								Global.debugMode = true;
							}
							else if (args_[1] == "0")
							{
								Global.debugMode = false;
							}
						}
					}
				}
			}

			// Without an explicit cloud host switch, the host pair comes from the run level, and
			// that level is written to settings.
			if (!urmetCloudInitialized)
			{
				// Definizione dell'host per la comunicazione con il cloud
				int cloudRegion = SharedGlobal.SettingsManager.GetAppSetting("cloudRegion", 0);
                // A stored -1 is written back unchanged, while this run uses region 0 for the
                // client base.
                if (cloudRegion == -1)
                {
                    SharedGlobal.SettingsManager.SetAppSetting("cloudRegion", -1);
                    cloudRegion = 0;
                }

				// Any run level other than "debug" or "qac" falls through to the release hosts and
				// is stored as "release".
				if (Global.getRunLevel() == "debug")
				{
					SharedGlobal.SettingsManager.SetAppSetting("runLevel", "debug");
					BelbedexHttpClient.setBelbedexHttpClientBase(new string[] { "api-dev.intercomhub.example", "api-dev.intercomhub-cn.example" }, cloudRegion, APIKEY);
				}
				else if (Global.getRunLevel() == "qac")
				{
					SharedGlobal.SettingsManager.SetAppSetting("runLevel", "qac");
					BelbedexHttpClient.setBelbedexHttpClientBase(new string[] { "api-preprod.intercomhub.example", "api-preprod.intercomhub-cn.example" }, cloudRegion, APIKEY);
				}
				else
				{
					SharedGlobal.SettingsManager.SetAppSetting("runLevel", "release");
					BelbedexHttpClient.setBelbedexHttpClientBase(new string[] { "www.intercomhub.example", "intercomhub-cn.example" }, cloudRegion, APIKEY);
				}
			}

			// Definizione dell'origine delle richieste al cloud
			BelbedexHttpClient.setBelbedexHttpClientOrigin("BRINOREX");


			// Verifica se ci sono già diverse istanze di questo programma aperte.
			// In tal caso chiudi tutto
			bool isInitialized = false;
			ZalneTro.ResourceStringLoader.LoadTranslations();
			FendaTia.ResourceStringLoader.LoadTranslations();
			// The friendly name minus its last four characters gives the process name, so
			// "BrinoRex.exe" becomes "BrinoRex" and every running copy of this program is matched.
			Process[] running = Process.GetProcessesByName(AppDomain.CurrentDomain.FriendlyName.Remove(AppDomain.CurrentDomain.FriendlyName.Length - 4));
			if (running.Length > 1)
			{
				// When more than one copy is running, the first one whose Id differs from this
				// process is killed, and this instance continues.
				Process p = running.Where(process => process.Id != Process.GetCurrentProcess().Id).First();
				p.Kill();
				isInitialized = true;
			}
            else
            {
				isInitialized = true;
            }

			if(isInitialized)
            {
				// At this point UPTKManager is reading the default values for the UPTK library, so we have to ensure that the UPTK library used
				// is the one shipped with Installer Tools, otherwise any external UPTK library won't open because of version mismatch. If the external
				// library is loaded before that Installer Tools are installed after, it won't be replaced because it is open (locked) and calls from
				// Installer Tools won't work because the loaded library is not the one suitable for Installer Tools

				string title = T.getText("STR_IS_RUNNING_AND_MAY_INTERFERE");
				string warning = T.getText("STR_OTHER_PROCESS_RUNNING");
				List<string> processList = new string[] { "MaxForPC", "SwitchBoard", "UPTKConnection", "DorroVan", "UPTKTools", "NORVIDORTools", "VillaKitUpdater", "IITLauncher", "NorviDorServiceTools" }.ToList();
				// When verifyOtherProcess returns false, the application exits before any window
				// is created.
				bool check = FensaRa.VerifyOtherProcess.verifyOtherProcess(processList, title, warning);
				if (!check)
				{
					Global.Exit(0, false, false);
				}
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// per rendere il font compatibile se non ci sono le librerie della Gill Sans
			Global.loadFontCollection();

			if (isInitialized && !Global.UPTKCheckDisabled)
			{
				// If the quick check finds the UPTK ports busy, a wait window polls them for up to
				// about twenty seconds. The worker's result is discarded, and the
				// AreUPTKPortsInUse check that follows decides whether to exit.
				if (UPTKManager.AreUPTKPortsInUseNoGUI())
                {
					_ = WaitWindow.Show(UPTKPortsCheckWorker, T.getText("STR_PLEASE_WAIT"), false);
                }

				if (UPTKManager.AreUPTKPortsInUse())
				{
					Global.Exit(0, false, false);
				}
			}

			if(isInitialized)
			{
				// A log file is written only in debug or QAC mode, or when forced logs are
				// enabled.
				Logger.logConfig(Global.isDebugMode() || Global.isQACMode() || Global.forcedLogsEnabled(), "IIT350.log");
				Logger.log("**************************************************************");
				Logger.log("IIT 3.5.0 APPLICATION " + Assembly.GetEntryAssembly().GetName().Version + " STARTED On " + DateTime.Now);
				Logger.log(".NET Framework Version: " + Environment.Version);
				Global.SystemInfoUtils.GetSystemInfo();
				Global.SystemInfoUtils.GetProcessorInfo();
				Logger.log("**************************************************************");

				// Both handlers are attached just before Application.Run, so an exception raised
				// earlier in Main does not reach them.
				Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
				Trace.Flush();

				Application.Run(new frmMain());
			}
		}

		/// <summary>
		/// Runs inside WaitWindow and reports in e.Result whether the ports are still busy.
		/// </summary>
		private static void UPTKPortsCheckWorker(object sender, WaitWindowEventArgs e)
		{
			bool uptk_ports_in_use = false;
			// Progress is 100 - i*5, so the first poll shows 0 and each further poll adds 5. The
			// loop stops once the ports are free or after 21 polls at i = 0, each followed by a
			// one-second sleep.
			int i = 20;
			do
			{
				WaitWindow.Instance.setProgress(100 - (i * 5));
				uptk_ports_in_use = UPTKManager.AreUPTKPortsInUseNoGUI();
				Thread.Sleep(1000);
			}
			while(--i >= 0 && uptk_ports_in_use == true);

			WaitWindow.Instance.setProgress(100);
			e.Result = uptk_ports_in_use;
		}

		public static void Restart()
		{
			// The logs are closed first, so the relaunched process can open the log file.
			Logger.closeLogs();

            // UPTK is left running while a remote project is connected through the selected
            // interface; in every other case it is shut down.
            if (UPTKManager.Instance.SelectedInterface != null && UPTKManager.Instance.SelectedInterface.IsConnected && Project.Instance != null && Project.Instance.getProjectSettigs() != null && Project.Instance.getProjectSettigs().isRemote)
            {
                Logger.log("Avoid shutting down UPTK to prevent hanging the program");
            }
            else
            {
                UPTKManager.Instance.UPTKShutDown(true);
            }

			// Wait until the UPTK connection exit
			Thread.Sleep(2000);

			// The relaunch goes through a hidden cmd.exe. This lets Global.Exit end this process
			// first and shortens the time two instances overlap, although the duplicate-instance
			// check in Main would still kill one.
			ProcessStartInfo psi = new ProcessStartInfo
			{
				Arguments = getIITRestartCommand(),
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = true,
				FileName = "cmd.exe"
			};

			System.Diagnostics.Process.Start(psi);
			Global.Exit(0, true, false);

		}

		public static string getIITRestartCommand()
        {
			// Writes each global back in the key=value form that Main parses, so the run level,
			// language and flags carry over. No cloud host switch is written, so the hosts are
			// chosen again from the run level.
			return "/C timeout /T 1 /NOBREAK && \"" + Application.ExecutablePath + "\" lang=" + SharedGlobal.getApplicationLanguage().cultureInfo.ToString() + " runLevel=" + Global.getRunLevel() + " debugMode=" + (Global.debugMode ? "1" : "0") + " noUPTKCheck=" + (Global.UPTKCheckDisabled ? "1" : "0") + " forcedUpgrade=" + (Global.forcedUpgrade ? "1" : "0") + " forceLogs=" + (Global.forceLogs ? "1" : "0");
		}

        /// <summary>
        /// Handle the UI exceptions by showing a dialog box and logging them.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			// The message and stack trace are shown and then logged, and the logs are closed
			// afterwards.
			MessageBox.Show(e.Exception.Message + "\n" + e.Exception.StackTrace, "Program Exception");

			Logger.log(e.Exception.Message);
			Logger.log(e.Exception.StackTrace);
			Logger.closeLogs();
		}

		/// <summary>
		/// Handle non-UI thread exceptions by showing a dialog box and logging them.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Exceptions from non-UI threads are reported the same way as UI exceptions, using
			// ExceptionObject cast to Exception.
			MessageBox.Show((e.ExceptionObject as Exception).Message + "\n" + (e.ExceptionObject as Exception).StackTrace, "Program Exception");

			Logger.log((e.ExceptionObject as Exception).Message);
			Logger.log((e.ExceptionObject as Exception).StackTrace);
			Logger.closeLogs();
		}
	}
}
