using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrinoRex;
using BrinoRex.Projects;
using FendaTia;
using FensaRa.Uptk;
using IITShared.IPerFWInfo;
using Tests.FendaTia;
using Xunit;
using ZalneTro;

namespace Tests.BrinoRex
{
    /// <summary>
    /// The main window, one per process as in the program: building it builds and wires every model, as at
    /// start. The cloud is the stand-in (as with the program's urmetCloud argument); the firmware manifest
    /// server is a closed loopback port (no manifest: the check stays idle).
    /// </summary>
    public class MainWindowFixture
    {
        public const string INSTALLER = "verified@test.localhost", ADMIN_PASSWORD = "Admin123456";
        public const long SITE_ID = 1690000000;

        public frmMain Main { get; private set; }

        public MainWindowFixture()
        {
            if (IPerFWInfoManager.Instance == null)
                IPerFWInfoManager.create(Path.Combine(Path.GetTempPath(), "brinorex-" + Guid.NewGuid().ToString("N")));
            IPerFWInfoManager.Instance.setServerUrl("http://127.0.0.1:1/Releases/getManifest.php");
            if (frmMain.instance == null)
            {
                global::FendaTia.BelbedexHttp.BelbedexHttpClient.setBelbedexHttpClientBase(new string[] { new CloudStandIn().Host }, 0, "");
                // Made and loaded as Application.Run does (the panels get their handles at Load), never shown.
                IntPtr handle = new frmMain().Handle;
                typeof(Form).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frmMain.instance, new object[] { EventArgs.Empty });
            }
            Main = frmMain.instance;
        }

        public static string NewProjectPath()
        {
            return Path.Combine(Path.GetTempPath(), "brinorex-projects-" + Guid.NewGuid().ToString("N"), "site");
        }

        /// <summary>Runs the UI loop until done() or the timeout.</summary>
        public static bool PumpUntil(Func<bool> done, int seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Waits for a cloud call as the window does: the UI loop runs meanwhile, so that the call's
        /// continuations posted to it run (blocking this thread would hold them forever).
        /// </summary>
        public static T Pump<T>(System.Threading.Tasks.Task<T> call)
        {
            Assert.True(PumpUntil(() => call.IsCompleted, 60), "the cloud call did not end");
            return call.GetAwaiter().GetResult();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }

        /// <summary>
        /// Runs action while a timer plays the user, once per dialog: onForm first (true: it took the form);
        /// the login form gets email's credentials, a password box gets password (the first first), message boxes and the
        /// network-settings dialog are read and closed. A modal dialog still open after a minute (or seconds) is closed
        /// (no hang). Returns what was read (into seen when given).
        /// </summary>
        public static List<string> AsUser(Action action, string password = ADMIN_PASSWORD, string email = INSTALLER, Func<Form, bool> onForm = null, string first = null, List<string> seen = null, int seconds = 60)
        {
            seen = seen ?? new List<string>();
            // On the dialog's thread.
            Action<Form, MethodInvoker> answer = (f, a) => f.BeginInvoke(a);
            HashSet<Form> done = new HashSet<Form>();
            DateTime end = DateTime.Now.AddSeconds(seconds);
            using (Timer user = new Timer { Interval = 200 })
            {
                user.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (DateTime.Now > end && f.Modal)
                            answer(f, f.Close);
                        else if (!f.Visible || !done.Add(f) || onForm != null && onForm(f))
                            continue;
                        else if (f is FormLogin)
                            answer(f, () =>
                            {
                                Field<TextBox>(f, "loginPanel_textBoxLogin").Text = email;
                                Field<TextBox>(f, "loginPanel_textBoxPassword").Text = CloudStandIn.PASSWORD;
                                typeof(FormLogin).GetMethod("btnLogin_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, null });
                            });
                        else if (f is frmStyledInputBox)
                        {
                            seen.Add(f.Text);
                            answer(f, () =>
                            {
                                f.Controls.OfType<TextBox>().First().Text = first ?? password;
                                first = null;
                                f.DialogResult = DialogResult.OK;
                            });
                        }
                        else if (f.GetType().Name == "MessageBoxForm" || f is frmNetworkSettings || f.GetType() == typeof(Form) && All(f).Any(c => c is Button))
                        {
                            // Mono's message box draws its text; FFMessageBox is a form with labels and buttons.
                            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            seen.Add(text != null ? (string)text.GetValue(f) : f.GetType() == typeof(Form) ? string.Join(" ", All(f).OfType<Label>().Select(l => l.Text)) : f.Text);
                            answer(f, f.Close);
                        }
                    }
                };
                user.Start();
                action();
            }
            return seen;
        }

        /// <summary>Clicks the button (or cell, header: e) of o whose Click handler is handler, as the user does.</summary>
        public static void Click(object o, string handler, EventArgs e = null)
        {
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, e ?? EventArgs.Empty });
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>As the user in a file dialog (Mono's DialogForm; an onForm of AsUser): types path as the file's name and accepts.</summary>
        public static bool PickFile(Form f, string path)
        {
            if (f.GetType().Name != "DialogForm")
                return false;
            f.BeginInvoke((MethodInvoker)(() =>
            {
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<FileDialog>(f, "owner"))).Text = path;
                f.AcceptButton.PerformClick();
            }));
            return true;
        }

        /// <summary>
        /// Connects to the device stand-in's site as the user does from the start window: a new start (NewStart) on a new
        /// project, the adapter the window offers first, discovery, then the administrator
        /// password the key acquisition asks (first a wrong one). The start is not logged in (the login is the process's) and
        /// forces the login: the user answers its notice and form, the password box waits for it. The site's keys, configuration and system id become the
        /// project's; the start links the site on the cloud. Returns the login's and the start's dialogs (onForm: as AsUser's).
        /// </summary>
        public static List<string> Connect(Func<Form, bool> onForm = null)
        {
            frmMain main = frmMain.instance ?? new MainWindowFixture().Main;
            NewStart();
            Assert.True(main.openProject(NewProjectPath(), false, true));
            bool afterLogin = true;
            List<string> seen = new List<string>();
            main.selectInterface(InterfaceDefinition.getLocalInterfaces()[0]);
            AsUser(() =>
            {
                main.startOnline();
                PumpUntil(() => Models.Instance.ModelConfiguration.isReady && Project.Instance.getProjectSettigs().configAvailable && Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem(), 90);
            }, first: "wrong", seen: seen, onForm: f =>
            {
                afterLogin &= !(f is frmStyledInputBox) || Global.BelbedexCloudLoggedIn;
                return onForm != null && onForm(f);
            });
            Assert.Equal(1, seen.Count(m => m.Contains(USharpShared.T.getText("STR_INFO_URMET_CLOUD_CONNECTION_MANDATORY"))));
            Assert.True(seen.Contains(USharpShared.T.getText("STR_URMET_CLOUD_CONNECTED")) && afterLogin && Global.BelbedexCloudLoggedIn);
            return seen;
        }

        /// <summary>
        /// A new start, a process of its own in the program: the UPTK session of an earlier start ends first (as Program.Restart
        /// ends it), the configuration model starts over, the site is as it starts (an earlier start locked it with an
        /// administrator password of its own), not logged in. A notice of another program of this process (the DorroVan tests'
        /// discoveries) may still be replaying the earlier start's state on the UPTK subscriber's thread, under the model's
        /// lock, with a box open (the distributed state's): the user closes it before the start, which would wait for that lock.
        /// </summary>
        public static void NewStart()
        {
            UPTKManager.Instance.UPTKShutDown();
            ConfigurationModel model = Models.Instance.ModelConfiguration;
            model.abortStartup();
            AsUser(() => PumpUntil(() =>
            {
                bool free = System.Threading.Monitor.TryEnter(model);
                if (free)
                    System.Threading.Monitor.Exit(model);
                return free;
            }, 60));
            FensaRa.UptkSession.StubResetSite();
            Global.BelbedexCloudLoggedIn = false;
        }

        /// <summary>Connected to the site with its project, its configuration the devices' and the site locked by this start (Connect when not: other tests reset the site).</summary>
        public static void Site()
        {
            if (frmMain.instance == null || Models.Instance.ModelApplication.State != ApplicationModel._States.STATE_CONNECTED || Project.Instance.getProjectSettigs().systemId != SITE_ID
                || !Models.Instance.ModelConfiguration.IsConfigurationAlignedToSystem() || Models.Instance.ModelDiagnostic.isSystemLocked() != eSystemLockedStatus.LOCKED)
            {
                Connect();
                // The start locks the site last, a few seconds after the keys (a new start meanwhile would find it unlocked).
                Assert.True(PumpUntil(() => Models.Instance.ModelDiagnostic.isSystemLocked() == eSystemLockedStatus.LOCKED, 30), "the start did not lock the site");
            }
        }

        /// <summary>Edit on the Configuration panel: the configurator stand-in saves with its user's entries (see WithConfigurator), the installer password asked is given.</summary>
        public static void Edit(params string[] entries)
        {
            WithConfigurator(() => AsUser(() =>
            {
                Click(Field<usrPanelConfiguration>(frmMain.instance, "pnlConfiguration"), "btnCfgDistEdit_Click");
                PumpUntil(() => Models.Instance.ModelConfiguration.State == ConfigurationModel._States.STATE_MODIFIED, 30);
            }, "admin"), entries);
        }

        /// <summary>
        /// Runs action with the configurator stand-in where Create and Edit start it and with its user's
        /// entries (name, value of its CONFIGURATOR_STUB_ variables).
        /// </summary>
        public static void WithConfigurator(Action action, params string[] entries)
        {
            string configurator = UtilityClass.Utils.getConfiguratorLocalPath();
            bool placed = !File.Exists(configurator);
            try
            {
                if (placed)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(configurator));
                    File.Copy(Path.Combine(Path.GetDirectoryName(typeof(MainWindowFixture).Assembly.Location), "configurator.exe"), configurator);
                }
                for (int i = 0; i < entries.Length; i += 2)
                    Environment.SetEnvironmentVariable("CONFIGURATOR_STUB_" + entries[i], entries[i + 1]);
                action();
            }
            finally
            {
                for (int i = 0; i < entries.Length; i += 2)
                    Environment.SetEnvironmentVariable("CONFIGURATOR_STUB_" + entries[i], null);
                if (placed && File.Exists(configurator))
                    Directory.Delete(Path.GetDirectoryName(configurator), true);
            }
        }
    }

    [Collection("Uptk")]
    public class StartTests : IClassFixture<MainWindowFixture>, IClassFixture<SiteRestore>
    {
        private readonly MainWindowFixture mFixture;

        public StartTests(MainWindowFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void OnlineStartFillsTheProjectAnOfflineStartOpens()
        {
            frmMain main = mFixture.Main;
            // Online: the loading ends (before its countdown) and the site's keys and configuration fill the project, saved
            // once the program has locked the site. (The model's state is not read: in this process the DorroVan tests'
            // discoveries reach the window's UPTK session too, and the last one handled leaves discovery done.)
            List<string> dialogs = MainWindowFixture.Connect();
            // The administrator password asked twice (a wrong one first); the site's keys are this PC's, its configuration receiver off again.
            Assert.Equal(2, dialogs.Count(d => d == USharpShared.T.getText("STR_ADMINISTRATOR_PASSWORD")));
            Assert.True(Models.Instance.ModelConfiguration.isReady);
            Assert.Equal(1695000000L, UPTKManager.Instance.GetLocalKeyTimestamp());
            Assert.False(UPTKManager.Instance.IsConfigReceiverCapabilityOn());
            Assert.True(MainWindowFixture.PumpUntil(() => frmLoading.getInstance() == null && !Project.Instance.hasPendingChanges, 30));
            // The configuration and system id of the site's devices are the project's now.
            ProjectSettings settings = Project.Instance.getProjectSettigs();
            Assert.True(settings.systemId == MainWindowFixture.SITE_ID && settings.configAvailable && File.Exists(Project.Instance.getUserConfigurationPath()));
            // The site's three devices (an upgrader server the DorroVan engine test adds to the test process's UPTK session
            // reaches this window's list whenever its window loop next runs, perhaps after this start's enumeration).
            Assert.Equal(3, UPTKManager.Instance.GetDescriptorListCopy().Count(d => d.dev_type != UPTK_Extension.UPTK_Extension_Wrapper.McastDevType.UPGRADER_SERVER));
            string project = Path.GetDirectoryName(Project.Instance.getUserConfigurationPath());
            // A new start on it, offline, with the keys UPTK wrote online.
            UPTKManager.Instance.UPTKShutDown();
            Assert.True(main.openProject(project, false, false) && main.startOffline());
            Assert.True(Models.Instance.ModelApplication.isOfflineMode);
            Assert.Equal(ConfigurationModel._States.STATE_LOADED, Models.Instance.ModelConfiguration.State);
            // Without its key files the project is refused, as is a new project (no configuration); a folder without
            // project is not opened, nor is a new one made over a project.
            File.Delete(Project.Instance.getOnlineKeysPath());
            File.Delete(Project.Instance.getOfflineKeysPath());
            Assert.True(main.openProject(project, false, false));
            Assert.False(main.startOffline());
            Assert.False(main.openProject(project, false, true) || main.openProject(Path.Combine(project, "uptk"), false, false));
            Assert.True(main.openProject(MainWindowFixture.NewProjectPath(), false, true));
            Assert.False(main.startOffline());
        }
    }
}
