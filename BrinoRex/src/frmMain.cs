using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrinoRex.Projects;
using FensaRa.Uptk;
using IITShared;
using USharpShared;
using ZalneTro;

namespace BrinoRex
{
    /// <summary>
    /// Main window: the five panels (Cloud, Configuration, Date/Time, Diagnostic, Maintenance),
    /// one shown at a time from the buttons on the left. It builds and wires the models, opens the
    /// project, sets the network adapter, and starts online (discovery, loading, connected) or
    /// offline. The models call back into it from their threads (passwords, cloud login,
    /// loading), so those members come over to the UI thread.
    /// </summary>
    public partial class frmMain : Form
    {
        public static frmMain instance;
        public static bool ServerDetectedInServerlessMode = false;

        public bool IsErrorDialogOn { get; set; }

        private usrPanelCloud pnlCloud;
        private usrPanelConfiguration pnlConfiguration;
        private usrPanelDateTime pnlDateTime;
        private usrPanelDiagnostic pnlDiagnostic;
        private usrPanelMaintenance pnlMaintenance;
        private readonly List<UserPanel> mPanels = new List<UserPanel>();
        private readonly List<Button> mNavButtons = new List<Button>();
        private Panel mContent;
        private FlowLayoutPanel mNav;
        private Button btnLogin;
        private Label lblStatus;

        private frmLoading mLoading;
        private bool mAskingAdminPassword;
        private bool mEnforcingLogin;
        private bool mNetworkSettingsDialogOn;
        private bool mNetworkSettingsWarningShown;
        private bool mStarted;
        private bool mDevicesEnumerated;

        public static frmMain getInstance()
        {
            return instance;
        }

        public frmMain()
        {
            instance = this;
            InitializeComponent();

            // The panels are built on the UI thread: creating them builds Models.Instance and
            // UPTKManager.Instance, whose timers need it.
            pnlCloud = new usrPanelCloud(this);
            pnlConfiguration = new usrPanelConfiguration(this);
            pnlDateTime = new usrPanelDateTime(this);
            pnlDiagnostic = new usrPanelDiagnostic(this);
            pnlMaintenance = new usrPanelMaintenance(this);

            // The diagnostic panel must be the model's GUI before the models start (DiagnosticModel.init).
            pnlDiagnostic.Model = Models.Instance.ModelDiagnostic;
            pnlConfiguration.Model = Models.Instance.ModelConfiguration;
            pnlDateTime.Model = Models.Instance.ModelDateTime;
            pnlMaintenance.Model = Models.Instance.ModelMaintenance;

            Models.Instance.init();
            Models.Instance.ModelConfiguration.attachApplicationModel();
            Models.Instance.ModelSecurity.attachApplicationModel();

            addPanel(pnlCloud, "STR_URMET_CLOUD");
            addPanel(pnlConfiguration, "STR_CONFIGURATION");
            addPanel(pnlDateTime, "STR_DATE_TIME");
            addPanel(pnlDiagnostic, "STR_DIAGNOSTIC");
            addPanel(pnlMaintenance, "STR_MAINTENANCE");

            Models.Instance.ModelApplication.RequestedClose += (s, e) => BeginInvoke((MethodInvoker)(() => Global.Exit(0)));
            Models.Instance.ModelApplication.ChangedStatus += ModelApplication_ChangedStatus;
            Models.Instance.ModelApplication.ChangedUptkVersionAlignmentStatus += ModelApplication_ChangedUptkVersionAlignmentStatus;
            UPTKManager.Instance.ServerDetectedInServerlessMode += UPTKManager_ServerDetectedInServerlessMode;
            UPTKManager.Instance.DeviceEnumerateComplete += UPTKManager_DeviceEnumerateComplete;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            mContent = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            mNav = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 190, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.FromArgb(40, 48, 60), Padding = new Padding(8) };
            lblStatus = new Label { Dock = DockStyle.Bottom, Height = 26, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.FromArgb(230, 230, 230), Padding = new Padding(6, 0, 0, 0) };
            btnLogin = new Button { Width = 170, Height = 36, FlatStyle = FlatStyle.Flat, ForeColor = Color.White, Text = T.getText("STR_INSTALLER_LOGIN") };
            btnLogin.Click += (s, e) => showLogin();
            Controls.Add(mContent);
            Controls.Add(mNav);
            Controls.Add(lblStatus);
            ClientSize = new Size(1180, 760);
            MinimumSize = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Dosis", 10);
            // The title Global.HideTitlebarIcon would set; its icon message needs user32, which Mono lacks.
            string suffix = Global.isDebugMode() ? " [DEBUG]" : Global.isQACMode() ? " [QAC]" : "";
            Text = "NorviDor Installer Tools " + T.getText("STR_VERSION") + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + suffix;
            FormClosing += frmMain_FormClosing;
            Shown += frmMain_Shown;
            ResumeLayout(false);
        }

        private void addPanel(UserPanel panel, string titleKey)
        {
            panel.Dock = DockStyle.Fill;
            panel.Visible = false;
            mContent.Controls.Add(panel);
            // Models post to the panels with BeginInvoke, so every panel gets its handle as soon as
            // the window is made (CreateControl makes none for a hidden panel).
            Load += (s, e) => { IntPtr handle = panel.Handle; };
            mPanels.Add(panel);

            Button b = new Button { Width = 170, Height = 40, FlatStyle = FlatStyle.Flat, ForeColor = Color.White, Text = T.getText(titleKey), TextAlign = ContentAlignment.MiddleLeft };
            b.Click += (s, e) => showPanel(panel);
            mNav.Controls.Add(b);
            mNavButtons.Add(b);
            if (mNavButtons.Count == 5)
                mNav.Controls.Add(btnLogin);
        }

        private void showPanel(UserPanel panel)
        {
            foreach (UserPanel p in mPanels)
            {
                if (p != panel)
                    p.Visible = false;
            }
            panel.Visible = true;
            for (int i = 0; i < mPanels.Count; i++)
                mNavButtons[i].BackColor = mPanels[i] == panel ? Color.FromArgb(0, 120, 190) : Color.Transparent;
        }

        public UserPanel CurrentPanel
        {
            get { return mPanels.Find(p => p.Visible); }
        }

        private void frmMain_Shown(object sender, EventArgs e)
        {
            refreshStatus();
            while (!mStarted)
            {
                using (frmStart start = new frmStart())
                {
                    if (start.ShowDialog(this) != DialogResult.OK)
                    {
                        Global.Exit(0);
                        return;
                    }
                    if (start.LoginRequested)
                    {
                        showLogin();
                        continue;
                    }
                    if (!openProject(start.ProjectPath, start.IsCloudProject, start.IsNewProject))
                    {
                        MessageBox.Show(this, T.getText("STR_ERROR_OPENING_PROJECT", start.ProjectPath), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }
                    selectInterface(start.Interface);
                    if (start.WorkOffline)
                    {
                        if (!startOffline())
                            MessageBox.Show(this, T.getText("STR_ERROR_WORK_OFFLINE_NO_CONFIGURATION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        startOnline();
                    }
                }
            }
        }

        /// <summary>
        /// Opens (or makes) the project and restores a configuration backup left by a failed import.
        /// </summary>
        public bool openProject(string path, bool isCloud, bool isNew)
        {
            if (!Models.Instance.ModelApplication.startProject(path, isCloud, isNew))
                return false;
            pnlConfiguration.importConfigurationBackupIfNeeded();
            refreshStatus();
            return true;
        }

        /// <summary>
        /// The adapter UPTK works on; the project remembers it for the next (offline) start.
        /// </summary>
        public void selectInterface(InterfaceDefinition iface)
        {
            UPTKManager.Instance.SelectedInterface = iface;
            UPTKManager.Instance.ModeProvFromNotify = true;
            if (iface != null && Project.Instance != null)
                Project.Instance.getProjectSettigs().lastUsedMac = iface.MacAddr;
        }

        /// <summary>
        /// Online: discovery and provisioning on the site, with the loading window until the
        /// devices have answered.
        /// </summary>
        public void startOnline()
        {
            mStarted = true;
            showPanel(pnlConfiguration);
            mLoading = new frmLoading();
            mLoading.Completed += (s, e) =>
            {
                mLoading = null;
                Models.Instance.ModelApplication.requestLoadingCompleted();
            };
            mLoading.Show(this);
            Models.Instance.ModelApplication.requestStart();
        }

        /// <summary>
        /// Offline: the project's configuration and keys without devices. False when the project
        /// has no configuration to work on.
        /// </summary>
        public bool startOffline()
        {
            if (Models.Instance.ModelApplication.workOffline() != 0)
                return false;
            mStarted = true;
            Models.Instance.ModelConfiguration.workOffline();
            Models.Instance.ModelSysLogs.workOffline();
            showPanel(pnlConfiguration);
            return true;
        }

        private void ModelApplication_ChangedStatus(object sender, EventArgs e)
        {
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() =>
                {
                    refreshStatus();
                    completeLoadingIfReady();
                }));
        }

        /// <summary>
        /// The loading ends once discovery is done and the devices have answered, unless they are
        /// rebooting into serverless mode (the countdown runs again then).
        /// </summary>
        private void completeLoadingIfReady()
        {
            if (mLoading != null && mDevicesEnumerated
                && Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE
                && !Models.Instance.ModelApplication.ServerBasedSystemRebootingIntoServerlessMode)
                mLoading.complete();
        }

        private void refreshStatus()
        {
            ProjectSettings ps = Project.Instance != null ? Project.Instance.getProjectSettigs() : null;
            string project = ps != null ? ps.projectName : T.getText("STR_NO_SITE_OPEN");
            string cloud = Global.BelbedexCloudLoggedIn && Models.Instance.ModelApplication.BelbedexCloudUser != null
                ? Models.Instance.ModelApplication.BelbedexCloudUser.email : T.getText("STR_NOT_LOGGED_IN");
            string state = Models.Instance.ModelApplication.isOfflineMode ? "   |   " + T.getText("STR_OFFLINE_MODE") : "";
            lblStatus.Text = project + state + "   |   " + cloud;
            btnLogin.Visible = !Global.BelbedexCloudLoggedIn;
        }

        private void UPTKManager_DeviceEnumerateComplete(object sender, EventArgs e)
        {
            mDevicesEnumerated = true;
            BeginInvoke((MethodInvoker)completeLoadingIfReady);
        }

        private void UPTKManager_ServerDetectedInServerlessMode(object sender)
        {
            ServerDetectedInServerlessMode = true;
            cancelLoading();
            BeginInvoke((MethodInvoker)(() =>
            {
                MessageBox.Show(this, T.getText("STR_ERROR_SERVER_DETECTED_IN_SERVERLESS_SYSTEM_TEXT"),
                    T.getText("STR_ERROR_SERVER_DETECTED_IN_SERVERLESS_SYSTEM_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }));
        }

        private void ModelApplication_ChangedUptkVersionAlignmentStatus(object sender, EventArgs e)
        {
            // The status also changes back to aligned, which needs no warning.
            if (Models.Instance.ModelApplication.UptkAligned)
                return;
            BeginInvoke((MethodInvoker)(() =>
            {
                MessageBox.Show(this, T.getText("STR_WARNING_UPTK_VERSION_MISMATCH"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }));
        }

        public bool IsNetworkSettingsDialogOn()
        {
            return mNetworkSettingsDialogOn;
        }

        public bool isAskingAdminPassword()
        {
            return mAskingAdminPassword;
        }

        public bool isAskingLogin()
        {
            return pnlCloud.askingLogin || mEnforcingLogin;
        }

        /// <summary>
        /// Asks the site's administrator (owner) password; "" when the user cancels.
        /// </summary>
        public string askAdministratorPassword(bool firstAttemptFailed)
        {
            string text = T.getText("STR_INSERT_ADMINISTRATOR_PASSWORD");
            if (firstAttemptFailed)
                text = T.getText("STR_WRONG_PASSWORD") + " " + text;
            return askPassword(T.getText("STR_ADMINISTRATOR_PASSWORD"), text, true);
        }

        public string askInstallerPassword()
        {
            return askPassword(T.getText("STR_INSTALLER_PASSWORD"), T.getText("STR_INSERT_INSTALLER_PASSWORD"), false);
        }

        private string askPassword(string title, string text, bool admin)
        {
            if (InvokeRequired)
            {
                // The administrator password waits for a cloud login being asked, and is asked again
                // if the login came up first: its box never opens over the login form.
                string answer = null;
                while (answer == null)
                {
                    while (admin && isAskingLogin())
                        System.Threading.Thread.Sleep(200);
                    answer = (string)Invoke(new Func<string>(() => admin && isAskingLogin() ? null : askPassword(title, text, admin)));
                }
                return answer;
            }

            if (admin)
                mAskingAdminPassword = true;
            try
            {
                if (mLoading != null)
                    mLoading.Hide();
                using (frmStyledInputBox box = new frmStyledInputBox(title, text, "", true))
                {
                    string pwd = box.ShowDialog(this) == DialogResult.OK ? box.getText() : "";
                    if (mLoading != null)
                        mLoading.Show(this);
                    return pwd;
                }
            }
            finally
            {
                mAskingAdminPassword = false;
            }
        }

        /// <summary>
        /// The model needs a cloud login: the user is told so, then the Cloud panel comes up with the
        /// login form, on the UI thread. Several checks may wait on the same login: while it is asked
        /// (or an administrator password is), they ask nothing; once one logged in, they ask no more.
        /// </summary>
        public void enforceUrmetCloudLogin()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)enforceUrmetCloudLogin);
                return;
            }
            if (Global.BelbedexCloudLoggedIn || isAskingLogin() || mAskingAdminPassword)
                return;
            mEnforcingLogin = true;
            try
            {
                if (mLoading != null)
                    mLoading.Hide();
                MessageBox.Show(this, T.getText("STR_INFO_URMET_CLOUD_CONNECTION_MANDATORY"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                showLogin();
            }
            finally
            {
                mEnforcingLogin = false;
            }
        }

        private void showLogin()
        {
            showPanel(pnlCloud);
            if (mLoading != null)
                mLoading.Hide();
            pnlCloud.showUrmetCloudLoginForm();
            if (mLoading != null)
                mLoading.Show(this);
            refreshStatus();
        }

        /// <summary>
        /// After the login: the site is linked on the cloud and the installer's rights are checked.
        /// </summary>
        public void onUrmetCloudConnected()
        {
            Global.EnforceBelbedexCloud().ContinueWith(t => refreshCloudPanel());
            refreshStatus();
            pnlCloud.refreshUI();
            if (Project.Instance != null && Models.Instance.ModelApplication.State >= ApplicationModel._States.STATE_SERVER_DISCOVERY_DONE)
                Models.Instance.ModelApplication.checkForAuthorizedInstaller();
        }

        /// <summary>
        /// The Cloud panel is drawn again once the site is linked on the cloud (the share reads its state then).
        /// </summary>
        public void refreshCloudPanel()
        {
            pnlCloud.refreshUI();
        }

        /// <summary>
        /// Closes the loading window without completing it; an error message follows.
        /// </summary>
        public void cancelLoading()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)cancelLoading);
                return;
            }
            if (mLoading != null)
                mLoading.cancel();
            mLoading = null;
        }

        public void DoCheckInstallerRights()
        {
            Models.Instance.ModelApplication.checkForAuthorizedInstaller();
        }

        public void showDateAndTimePanel()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)showDateAndTimePanel);
                return;
            }
            showPanel(pnlDateTime);
        }

        /// <summary>
        /// After a distribution: if this PC's adapter no longer matches the network settings of
        /// the configuration, the user sees both and reconnects (the program restarts).
        /// </summary>
        public void showNetworkSettingsChangedWarningIfNeeded()
        {
            if (mNetworkSettingsWarningShown || ConfigurationManager.instance() == null)
                return;
            systemSettingsInfo info;
            if (ConfigurationManager.instance().getSystemSettingsFromConfiguration().checkConsistency(out info))
                return;
            mNetworkSettingsWarningShown = true;
            mNetworkSettingsDialogOn = true;
            DialogResult dr;
            using (frmNetworkSettings dlg = new frmNetworkSettings(info))
            {
                dr = dlg.ShowDialog(this);
            }
            mNetworkSettingsDialogOn = false;
            if (dr == DialogResult.OK)
            {
                MessageBox.Show(this, T.getText("STR_NETWORK_SETTINGS_CHANGED_RECONNECT"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                Program.Restart();
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Global.isExiting)
                return;
            foreach (UserPanel p in mPanels)
                ((PanelBase)p).DisposeObjects();
            Global.Exit(0);
        }
    }
}
