/*
 * Runs the launcher's start-up window: it checks connectivity and updates, then offers three
 * actions once the check settles. The constructor reads the run level and builds the update
 * manifest URL. Load starts a 1.5 s animation and timeout timer and runs the update check on a
 * thread-pool task. The check either waits for the AutoUpdater reply and downloads the manifest,
 * which sets mReady, or takes the offline path, which is governed by a 180-day window since the
 * last successful check. showMainGUI polls mReady on its own thread before revealing the buttons;
 * background work reaches controls only through Invoke or BeginInvoke, and closing the form exits
 * the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using IITShared;
using IITShared.IPerFWInfo;
using FensaRa.Uptk;
using USharpShared;

using ZalneTro;

namespace IITLauncher
{
    public partial class FormIntro : Form
    {
        /// <summary>
        /// Counts Ctrl+Alt clicks on the welcome label; three of them open the password prompt.
        /// </summary>
        private int mClicks;
        /// <summary>
        /// Dot phase of the status animation, cycling 0..3.
        /// </summary>
        private int mCounter;
        /// <summary>
        /// Timer ticks since Load; compared against UPDATE_CHECK_TIMEOUT to give up waiting for the
        /// update reply.
        /// </summary>
        private int mTotalCounter;
        /// <summary>
        /// Raises Elapsed on a thread-pool thread, not the UI thread, so OnTimedEvent must marshal
        /// label updates through Invoke.
        /// </summary>
        private System.Timers.Timer mTimer;
        /// <summary>
        /// Version chosen in a picker, with any auto-detected suffix stripped; also reused later to
        /// reopen the firmware wizard from checkNetworkSettings.
        /// </summary>
        private string mNorviDorVersion = "";
        /// <summary>
        /// Suffix appended to the window title, such as " [DEBUG]"; it stays empty for release.
        /// </summary>
        private string mStrRunLevel = "";

        /// <summary>
        /// Counted in timer ticks, not seconds: with a 1500 ms interval the timeout fires on the
        /// 31st tick, about 46.5 s after Load.
        /// </summary>
        private const int UPDATE_CHECK_TIMEOUT = 30;

        /// <summary>
        /// Built in checkRunLevel; used both by AutoUpdater.Start and by the manifest download.
        /// </summary>
        private string mAutoUpdaterManifestURL = "";

        /// <summary>
        /// Keeps a second failure path from stacking another no-internet dialog while one is open.
        /// The timer timeout and the AutoUpdater callback can both report failure.
        /// </summary>
        private bool mShowingNoInternetDialog;

        /// <summary>
        /// Set at the end of construction, so it is assigned only after the run-level dialogs have
        /// been dismissed.
        /// </summary>
        public static FormIntro Instance;

        public FormIntro()
        {
            // Controls must exist before anything else touches them.
            InitializeComponent();
            // Has to run before Load, because Load reads mStrRunLevel and checkForUpdates reads
            // mAutoUpdaterManifestURL.
            checkRunLevel();
            Instance = this;
        }

        private void FormIntro_Load(object sender, EventArgs e)
        {
            Text = "NorviDor Installer Tools " + T.getText("STR_VERSION") + " " +
                System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() + mStrRunLevel;

            // Starts with no dots; OnTimedEvent then adds 1 to 3 of them.
            labelStatus.Text = T.getText("STR_CHECKING_FOR_UPDATES").Replace("...", "");

            // The action buttons stay hidden until showMainGUI or byPassUpdates reveals the panel.
            panelMain.Visible = false;

            mTimer = new System.Timers.Timer(1500);
            mTimer.Elapsed += OnTimedEvent;
            mTimer.AutoReset = true;
            // Starts the repeating tick that both animates the label and counts toward the
            // timeout.
            mTimer.Enabled = true;

            // Reset here so the timeout is measured from this Load.
            mTotalCounter = 0;

            // The continuation runs on a thread pool thread, so checkForUpdates runs off the UI
            // thread; that is why every control access inside it goes through Invoke.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(t =>
                {
                    checkForUpdates();
                }
            );

            string strRunLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);

            // Only the visibility flags are set here; the panel that contains the buttons is still
            // hidden.
            button1.Visible = true;
            button2.Visible = true;

            label1.Text = T.getText("STR_WELCOME");

        }

        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {

            // Invoke blocks the timer thread until the label has been updated on the UI thread.
            this.Invoke(new MethodInvoker(() =>
                {
                    string status = T.getText("STR_CHECKING_FOR_UPDATES").Replace("...", "");
                    // Counts dots 1, 2, 3, 0, 1... so the text shows 1, 2, 3, then no dots.
                    mCounter = (mCounter + 1) % 4;
                    for (int i = 0; i < mCounter; i++)
                        status += ".";
                    labelStatus.Text = status;
                }
            ));

            // Post-increment means the comparison matches exactly once, on tick 31; later ticks
            // pass 30 and never match again. Unsubscribing first keeps a late AutoUpdater reply
            // from opening update dialogs after the offline path has started.
            if (mTotalCounter++ == UPDATE_CHECK_TIMEOUT)
            {
                AutoUpdater.CheckForUpdateEvent -= AutoUpdaterOnCheckForUpdateEvent;
                onCheckForUpdatesFailed();
            }

        }

        /// <summary>
        /// Thread-pool body of the start-up check. It creates the shared managers, then either goes
        /// online (update check plus manifest) or falls back through onCheckForUpdatesFailed, and
        /// finally marks the buttons visible.
        /// </summary>
        private void checkForUpdates()
        {

            IPerFWInfoManager.create(Application.StartupPath);
            Logger.log("Created FW Manager");

            NorviDorUtils.create();
            Logger.log("Created AppData");

            // A firewall check failure is logged and start-up continues.
            try
            {
                NorviDorUtils.Instance.checkFirewall();
                Logger.log("Checked Firewall");
            }
            catch (Exception ex)
            {
                Logger.log("Error while checking firewall: " + ex.Message);

                Logger.log("Let's move forward.");
            }

            UPTKManager.Instance.ModeProvFromNotify = true;

            // Localized button captions are set from the background thread through Invoke.
            this.Invoke(new MethodInvoker(() =>
                {
                    button1.Text = T.getText("STR_MANAGE_SITE");
                    button2.Text = T.getText("STR_FW_UPGRADE_SITE");
                    button3.Text = T.getText("STR_CHECK_SYSTEM_VERSION");
                }
            ));

            string strRunLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
            NorviDorFirmwareUtils.create("3.5.0");

            Logger.log("Now checking Internet connectivity");

            try
            {
                // Every route other than a successful manifest download, including any exception,
                // ends in onCheckForUpdatesFailed.
                if (NorviDorUtils.Instance.CheckForInternetConnection())
                {
                    Logger.log("Done");
                    // This timestamp feeds the 180-day offline allowance in
                    // onCheckForUpdatesFailed, and it is stored on every successful connectivity
                    // check.
                    SharedGlobal.SettingsManager.SetAppSetting<DateTime>("lastCheckForUpdates", DateTime.Now);
                    // The handler is attached before Start so the reply is not missed;
                    // AutoUpdaterOnCheckForUpdateEvent then decides between the update dialogs and
                    // showMainGUI.
                    AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
                    AutoUpdater.Start(mAutoUpdaterManifestURL);
                    
                    this.Invoke(new MethodInvoker(() =>
                    {
                        panelMain.Visible = false;
                    }
                    ));

                    UASUsageStats.pushUsageStats("IIT", NorviDorFirmwareUtils.CURRENT_IIT_FAMILY, "START");

                    IPerFWInfoManager.Instance.readInfoFromServer();
                    ManifestItem manifestItem;
                    // Downloads the manifest for the run level. On success the cloud host it names
                    // is persisted, so button1_Click can later pass it to the launched tool.
                    if (ManifestHandler.downloadManifestFile(strRunLevel, mAutoUpdaterManifestURL, out manifestItem))
                    {
                        SharedGlobal.SettingsManager.SetAppSetting("belbedexCloud", manifestItem.belbedexCloud);

                        SubComponentManager.HandleComponents();

                        // Releases the polling loop in showMainGUI, which then reveals the panel.
                        mReady = true;
                    }
                    else
                    {
                        onCheckForUpdatesFailed();
                    }
                }
                else
                {
                    onCheckForUpdatesFailed();
                }
            }
            catch (Exception ex)
            {
                onCheckForUpdatesFailed();
            }

            // Runs after either outcome unless a failure dialog has already exited the process.
            this.Invoke(new MethodInvoker(() =>
            {
                button1.Visible = true;
                button2.Visible = true;

            }
            ));

        }

        /// <summary>
        /// Offline fallback. If no check was ever recorded, or the last one is under 180 days old,
        /// the user may continue offline; otherwise the application exits. Example: a last check
        /// 100 days ago offers continuing, while 200 days ago shows the error and exits.
        /// </summary>
        private void onCheckForUpdatesFailed()
        {
            // Set on the calling thread before Invoke, so a second caller arriving during the
            // dialog returns immediately.
            if (mShowingNoInternetDialog) return;

            mShowingNoInternetDialog = true;
            this.Invoke(new MethodInvoker(() =>
                {
                    DateTime lastCheckForUpdates = SharedGlobal.SettingsManager.GetAppSetting<DateTime>(
                        "lastCheckForUpdates", new DateTime());
                    // Year 1 is the DateTime default returned when the setting was never stored,
                    // so a first run counts as within the window.
                    if (lastCheckForUpdates.Year == 1 ||
                        DateTime.Now - lastCheckForUpdates < TimeSpan.FromDays(180))
                    {
                        if (lastCheckForUpdates.Year == 1)
                        {
                            // Stamps a first run so that its 180-day window starts now.
                            SharedGlobal.SettingsManager.SetAppSetting("lastCheckForUpdates", DateTime.Now);
                        }
                        if (MessageBox.Show(T.getText("STR_NO_INTERNET_TEXT"),
                                T.getText("STR_NO_INTERNET_TITLE"),
                                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                        {
                            // Answering No ends the process; Yes continues offline.
                            Environment.Exit(0);
                        }

                        // Stops the tick so the animation and timeout no longer run while the
                        // offline start proceeds.
                        mTimer.Stop();
                        mTimer.Dispose();

                        IPerFWInfoManager.Instance.readInfoFromServer();

                        SubComponentManager.HandleComponents();

                        // Lets the showMainGUI loop finish, and the panel appears at once.
                        mReady = true;
                        showMainGUI();
                    }
                    else
                    {
                        // Reached only when more than 180 days have passed since the last
                        // successful check.
                        MessageBox.Show(T.getText("STR_NO_INTERNET_LONG_TIME_TEXT"),
                            T.getText("STR_NO_INTERNET_TITLE"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                        Environment.Exit(0);
                    }

                    // Reached only on the continue-offline path, since the other branch has
                    // already exited. A false result here ends the application.
                    if (!IPerFWInfoManager.Instance.readInfoFromServer())
                    {
                        MessageBox.Show(T.getText("STR_NO_INTERNET_MANIFEST_FAILURE_TEXT"),
                            T.getText("STR_NO_INTERNET_TITLE"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                        Environment.Exit(0);
                    }
                    // Cleared only when the process is still running, so a later failure can show
                    // the dialog again.
                    mShowingNoInternetDialog = false;
                }
            ));
        }

        /// <summary>
        /// Reveals the buttons immediately without waiting for mReady.
        /// </summary>
        private void byPassUpdates()
        {
            this.Invoke(new MethodInvoker(() =>
                {
                    panelMain.Visible = true;
                    labelStatus.Visible = false;
                }
            ));
        }

        // ReSharper disable once InconsistentNaming
        private bool mGUIStarted = false;
        /// <summary>
        /// Written by the check threads and read by the showMainGUI loop; it is the only signal
        /// that ends that loop.
        /// </summary>
        private bool mReady = false;

        /// <summary>
        /// Guarded so that only one waiting thread is started, even though several paths call it.
        /// </summary>
        private void showMainGUI()
        {
            if (mGUIStarted) return;
            mGUIStarted = true;
            Thread t1 = new Thread(() =>
            {
                string dots = "";
                int i = 0;
                // Polls every 500 ms. The lambda captures dots by reference and Invoke runs after
                // the reset, so the label shows no dots, then ".", then "...", then no dots again.
                while (!mReady)
                {
                    Thread.Sleep(500);
                    for (int q = 0; q < i; q++)
                        dots += ".";
                    if (i++ >= 3)
                    {
                        i = 0;
                        dots = "";
                    }
                    // Skips UI updates when the window handle does not exist, since Invoke needs
                    // one.
                    if (this.IsHandleCreated)
                        this.Invoke(new MethodInvoker(() =>
                            {
                                labelStatus.Text = T.getText("STR_CHECKING_FOR_UPDATES").Replace("...", "");
                                labelStatus.Text += dots;
                            }
                        ));
                }
                // Once mReady is set, the status label is swapped for the button panel.
                if (this.IsHandleCreated)
                    this.Invoke(new MethodInvoker(() =>
                        {
                            panelMain.Visible = true;
                            labelStatus.Visible = false;
                        }
                    ));
            });
            t1.Start();
        }

        /// <summary>
        /// Handling of the calls coming from AutoUpdater.NET
        /// </summary>
        /// <param name="args"></param>
        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // A null argument means the update check itself failed, and the else branch handles
            // it.
            if (args != null)
            {
                mTimer.Stop();
                mTimer.Dispose();
                // Used only to allow a downgrade: a version that differs from the installed one is
                // offered when the installer arguments contain "allowdowngrade=true" in any letter
                // case.
                bool currentEqualsInstalled = args.CurrentVersion == args.InstalledVersion;
                bool updateAvailable = args.IsUpdateAvailable;
                bool allowDowngrade = false;
                if (args.InstallerArgs != null)
                {
                    // ReSharper disable once StringLiteralTypo
                    if (args.InstallerArgs.ToLower().Contains("allowdowngrade=true")) allowDowngrade = true;
                }
                if (updateAvailable || (!currentEqualsInstalled && allowDowngrade))
                {

                    // check if the downloadPath exists. If not, the downloaded file can't be saved
                    // and the update fails
                    try
                    {
                        // Any error while preparing the tmp folder beside the executable is
                        // swallowed, and the download proceeds with AutoUpdater's default path.
                        string downloadPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"tmp");
                        if (!Directory.Exists(downloadPath))
                        {
                            Directory.CreateDirectory(downloadPath);
                        }
                        AutoUpdater.DownloadPath = downloadPath;
                    }
                    catch
                    {
                        // ignore
                    }
                    this.Invoke(new MethodInvoker(() =>
                        {
                            DialogResult dialogResult;

                            // Fills the localized update text with the offered version first and
                            // the installed version second.
                            string[] strReplacements = new string[2];
                            strReplacements[0] = args.CurrentVersion.ToString();
                            strReplacements[1] = args.InstalledVersion.ToString();

                            // A mandatory update offers only OK; an optional one offers Yes or No.
                            if (args.Mandatory)
                            {
                                dialogResult =
                                    MessageBox.Show(this, T.getText("STR_MANDATORY_UPDATE_TEXT", strReplacements),
                                        T.getText("STR_MANDATORY_UPDATE_TITLE"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                            }
                            else
                            {
                                dialogResult =
                                    MessageBox.Show(this, T.getText("STR_OPTIONAL_UPDATE_TEXT", strReplacements),
                                        T.getText("STR_OPTIONAL_UPDATE_TITLE"),
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Information);
                            }

                            if (dialogResult.Equals(DialogResult.Yes)
                                || dialogResult.Equals(DialogResult.OK))
                            {
                                try
                                {
                                    // After OK (mandatory) the process exits whether or not the
                                    // download started. After Yes it exits only when
                                    // DownloadUpdate returns true.
                                    if (AutoUpdater.DownloadUpdate() || dialogResult.Equals(DialogResult.OK))
                                    {
                                        Environment.Exit(0);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // ReSharper disable once LocalizableElement
                                    MessageBox.Show(exception.Message, exception.GetType().ToString(),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                }
                            }
                        }
                    ));
                    // Reached when the user declines or the download does not end the process, so
                    // start-up continues to the main buttons.
                    showMainGUI();
                }
                else
                {
                    // No update applies, so start-up continues; showMainGUI still waits for mReady
                    // from the manifest download.
                    mTimer.Stop();
                    mTimer.Dispose();
                    showMainGUI();
                }
            }
            else
            {
                MessageBox.Show(
                    T.getText("STR_UPDATE_CONNECTION_FAILED_TEXT"),
                    T.getText("STR_UPDATE_CONNECTION_FAILED_TITLE"), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                mTimer.Stop();
                mTimer.Dispose();
                // The offline fallback decides whether to continue. byPassUpdates then shows the
                // panel even if mReady is still false.
                onCheckForUpdatesFailed();
                byPassUpdates();
            }

        }

        /// <summary>
        /// Launches the selected tool version. It ensures the component is installed and current,
        /// builds a space-separated key=value argument string from the settings, starts the
        /// executable and exits this process.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            NorviDorVersionPicker versionPicker = new NorviDorVersionPicker(false);
            if (versionPicker.ShowDialog() == DialogResult.OK)
            {
                mNorviDorVersion = versionPicker.ChosenNorviDorVersion;
                if (!mNorviDorVersion.Equals(""))
                {
                    bool updateOK = true;
                    // The picker marks an auto-detected entry with a localized " (...)" suffix,
                    // which is removed to get the plain version.
                    if (mNorviDorVersion.Contains(T.getText("STR_AUTO_DETECTED")))
                    {
                        mNorviDorVersion = mNorviDorVersion.Replace(
                            " (" + T.getText("STR_AUTO_DETECTED") + ")", "");
                    }
                    string exePath = NorviDorUtils.getIITExePath(mNorviDorVersion);

                    // Updates only when the component is missing or out of date; otherwise
                    // updateOK stays true.
                    if (!SubComponentManager.Instance.isComponentAvailable(mNorviDorVersion) || !SubComponentManager.Instance.isComponentUpdated(mNorviDorVersion))
                    {
                        updateOK = SubComponentManager.Instance.updateComponent(mNorviDorVersion);
                    }

                    if (updateOK)
                    {
                        // Example result: "lang=it runLevel=release forceLogs=1". When no language
                        // is set the string starts with a space.
                        string argument = "";

                        string lang = SharedGlobal.SettingsManager.GetAppSetting<string>("language", null);
                        if (lang != null && lang.Length > 0)
                        {
                            argument += "lang=" + lang;
                        }

                        string runLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
                        // Any non-empty run level is passed through; an empty one becomes release.
                        if (runLevel.Length > 0)
                        {
                            argument += " runLevel=" + runLevel;
                        }
                        else
                        {
                            argument += " runLevel=release";
                        }

                        string noUPTKCheck = SharedGlobal.SettingsManager.GetAppSetting<string>("noUPTKCheck", null);
                        if (noUPTKCheck != null && noUPTKCheck.Length > 0)
                        {
                            argument += " noUPTKCheck=" + noUPTKCheck;
                        }

                        string forceLogs = SharedGlobal.SettingsManager.GetAppSetting<string>("forceLogs", null);
                        if (forceLogs != null && forceLogs.Length > 0)
                        {
                            argument += " forceLogs=" + forceLogs;
                        }

                        string debugEnabled = SharedGlobal.SettingsManager.GetAppSetting<string>("debugEnabled", null);
                        if (debugEnabled != null && debugEnabled.Length > 0)
                        {
                            argument += " debugEnabled=" + debugEnabled;
                        }

                        string forcedUpgrade = SharedGlobal.SettingsManager.GetAppSetting<string>("forcedUpgrade", null);
                        if (forcedUpgrade != null && forcedUpgrade.Length > 0)
                        {
                            argument += " forcedUpgrade=" + forcedUpgrade;
                        }

                        // The cloud host the update manifest names (stored at the online start).
                        string belbedexCloud = SharedGlobal.SettingsManager.GetAppSetting<string>("belbedexCloud", null);
                        if (belbedexCloud != null && belbedexCloud.Length > 0)
                        {
                            // The stored setting is passed under a different key name than the one
                            // it is saved with.
                            argument += " urmetCloud=" + belbedexCloud;
                        }

                        try
                        {
                            // A failed start is ignored, and the process exits below either way.
                            Process.Start(exePath, argument);
                        }
                        catch
                        {

                        }

                        Environment.Exit(0);
                    }
                    else
                    {
                        // Shown when updateComponent returns false; the message includes the
                        // expected executable path.
                        string[] args = new string[1];
                        args[0] = exePath;
                        MessageBox.Show(T.getText("STR_UNABLE_TO_FIND_EXE_TEXT", args),
                            T.getText("STR_PROBLEM_DETECTED"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show(T.getText("STR_EMPTY_VERSION_TEXT"),
                        T.getText("STR_PROBLEM_DETECTED"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Ends the whole process, including the polling and check threads, instead of only closing
        /// the form.
        /// </summary>
        private void FormIntro_FormClosing(object sender, FormClosingEventArgs e)
        {
            Environment.Exit(0);
        }

        private void label1_Click(object sender, EventArgs e)
        {
            string strRunLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
            // Counts only clicks made while both Ctrl and Alt are held; plain clicks do not reset
            // the count.
            if ((Control.ModifierKeys & Keys.Control) != 0 && (Control.ModifierKeys & Keys.Alt) != 0)
                ++mClicks;

            if (mClicks == 3)
            {
                mClicks = 0;

                SystemSounds.Asterisk.Play();

                PasswordForm password = new PasswordForm();
                // Confirming the password closes the application.
                if (password.ShowDialog() == DialogResult.OK)
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Normalizes the persisted run level and builds the manifest URL. An empty value is stored
        /// as debug, debug and qac show a warning and set the title suffix, and any other value is
        /// rewritten to release.
        /// </summary>
        private void checkRunLevel()
        {
            String strRunLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);

            if (strRunLevel.Equals(""))
            {
                SharedGlobal.SettingsManager.SetAppSetting("runLevel", "debug");
                strRunLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", null);
            }

            if (strRunLevel.Equals("debug"))
            {
                MessageBox.Show(T.getText("STR_DEBUG_MODE_WARNING_TEXT"),
                    T.getText("STR_WARNING"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                mStrRunLevel = " [DEBUG]";
            }
            else if (strRunLevel.Equals("qac"))
            {
                MessageBox.Show(T.getText("STR_QAC_MODE_WARNING_TEXT"),
                    T.getText("WARNING"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                mStrRunLevel = " [QAC]";
            }
            else
            {
                strRunLevel = "release";
                SharedGlobal.SettingsManager.SetAppSetting("runLevel", "release");
            }

            // cloudRegion 1 selects "cn" and any other value selects "eu". Example:
            // "<updateServerUrl>?level=release&region=eu".
            string region = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0) == 1 ? "cn" : "eu";
            mAutoUpdaterManifestURL = SharedGlobal.SettingsManager.GetAppSetting<string>("updateServerUrl") + "?level=" + strRunLevel + "&region=" + region;
        }

        /// <summary>
        /// Opens the firmware upgrade wizard for the chosen version and hides this form; the wizard
        /// can bring it back with Show.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            NorviDorVersionPicker versionPicker = new NorviDorVersionPicker(true);
            if (versionPicker.ShowDialog() == DialogResult.OK)
            {
                mNorviDorVersion = versionPicker.ChosenNorviDorVersion;
                using (new CenterWinDialog(this))
                {
                    LauncherWizard.FWUP01 lwIntro = new LauncherWizard.FWUP01(mNorviDorVersion);
                    this.Hide();
                    lwIntro.Show();
                }

            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            FormConnectUPTK fConnect = new FormConnectUPTK(this);
            fConnect.Show();
            this.Hide();
        }

        /// <summary>
        /// Each time the form becomes visible, including after checkNetworkSettings calls Show, the
        /// firmware model is created again.
        /// </summary>
        private void FormIntro_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                FWUModel.Create(false);
            }
        }

        /// <summary>
        /// Opens the version-check connection form and hides this one; the form receives this
        /// window so it can return to it.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            FormConnectUPTK fConnect = new FormConnectUPTK(this);
            fConnect.Show();
            this.Hide();
        }

        // ReSharper disable once InconsistentNaming
        private bool _showingNetworkSettingsChangedWarning = false;

        /// <summary>
        /// Does nothing until ConfigurationManagerLite exists. The flag keeps a second warning from
        /// opening while one is pending and is cleared on both outcomes. False when the warning
        /// was opened (the firmware-upgrade wizard, which calls this once the adapter is chosen,
        /// then leaves the rest to it).
        /// </summary>
        public bool checkNetworkSettings()
        {
            // Without a configuration manager there is nothing to compare, so the settings are
            // treated as consistent.
            if (ConfigurationManagerLite.instance() == null) return true;
            systemSettingsInfo aSystemSettingsInfo = null;
            if (!ConfigurationManagerLite.instance().getSystemSettingsFromConfiguration().checkConsistency(out aSystemSettingsInfo)
                && !_showingNetworkSettingsChangedWarning
                )
            {
                _showingNetworkSettingsChangedWarning = true;
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.WorkerReportsProgress = true;

                // The dialog runs on the worker thread. After it closes and a 2 s pause, results
                // go back to the UI thread through BeginInvoke.
                worker.DoWork += delegate (object o, System.ComponentModel.DoWorkEventArgs args)
                {
                    frmNetworkSettings systemSettingsChangedWarning = new frmNetworkSettings(aSystemSettingsInfo, ConfigurationManagerLite.instance());
                    DialogResult aDlgRes = systemSettingsChangedWarning.ShowDialog();
                    Thread.Sleep(2000);
                    if (aDlgRes == DialogResult.OK)
                    {
                        // After an OK the firmware model is rebuilt and a new wizard opens for
                        // mNorviDorVersion.
                        BeginInvoke(new MethodInvoker(delegate ()
                        {
                            MessageBox.Show(this,
                                T.getText("STR_RECONNECTION_REQUIRED"),
                                T.getText("STR_RECONNECTION_REQUIRED_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            _showingNetworkSettingsChangedWarning = false;

                            using (new CenterWinDialog(this))
                            {
                                FWUModel.getInstance().Destroy();
                                FWUModel.Create(false);
                                LauncherWizard.FWUP01 lwIntro = new LauncherWizard.FWUP01(mNorviDorVersion);
                                lwIntro.Show();
                            }
                        }));
                    }
                    else
                    {
                        // Otherwise the model is destroyed and this form is shown again, which
                        // recreates the model through FormIntro_VisibleChanged.
                        BeginInvoke(new MethodInvoker(delegate ()
                        {
                            MessageBox.Show(this,
                                T.getText("STR_RECONNECTION_REQUIRED_KO"),
                                T.getText("STR_RECONNECTION_REQUIRED_KO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            _showingNetworkSettingsChangedWarning = false;
                            FWUModel.getInstance().Destroy();
                            this.Show();
                        }));
                    }
                };
                worker.RunWorkerAsync();
                // Returns before the dialog closes; the outcome is handled by the callbacks above.
                return false;
            }
            return true;
        }
    }
}
