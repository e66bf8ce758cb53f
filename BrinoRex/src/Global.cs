using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using USharpShared;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using FendaTia.JSONElements;
using FendaTia.BelbedexHttp;
using BrinoRex.Projects;
using System.Globalization;
using System.ComponentModel;
using FensaRa.Uptk;
using System.Drawing.Text;
using System.Drawing;

namespace BrinoRex
{
    /// <summary>
    /// Process-wide state and helpers. Every member is static, so a value set here is seen by all
    /// forms.
    /// </summary>
    public class Global
    {
        internal static readonly String CURRENT_IIT_FAMILY = "3.5.0";
        public static bool isExiting = false;
        public static bool UPTKCheckDisabled = false;
        // DO NOT CHANGE
        // NOT SUPPORTED YET
        public const bool USE_BASE64_FOR_PASSWORDS = false;
        public static bool forceLogs = false;
        public static bool debugMode = false;
        public static bool forcedUpgrade = false;    // Non è ancora inserito nel datamodel quindi almeno lo mettiamo nell'exe
        public static Boolean BelbedexCloudLoggedIn = false;
        private static System.Globalization.CultureInfo mCultureInfo = null;

        /// <summary>
        /// Only "debug" and "qac" are recognised by the checks below. Any other value behaves as
        /// release.
        /// </summary>
        static string mRunLevel = "release";

        public static Font FONT_ARIAL_12 = new Font("Arial", 12);
        public static Font FONT_DOSIS_12 = new Font("Dosis", 12);
        public static Font FONT_ARIAL_16 = new Font("Arial", 16);
        public static Font FONT_DOSIS_16 = new Font("Dosis", 16);

        /// <summary>
        /// Filled by loadFontCollection from embedded resources. It must run before a font from
        /// this collection is requested.
        /// </summary>
        public static PrivateFontCollection PrivateFonts = new PrivateFontCollection();

        // DllImport for removing icon in title bar
        const uint WM_SETICON = 0x0080;
        const int ICON_SMALL = 0;

        [DllImport("gdi32.dll")]
        static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        [DllImport("User32.dll")]
        public extern static bool SetForegroundWindow(IntPtr hWnd);
        const int WM_SETTEXT = 0x000C;

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, string lParam);
        public static void setRunLevel(string v)
        {
            mRunLevel = v;
        }
        public static string getRunLevel()
        {
            return mRunLevel;
        }
        public static bool isDebugMode()
        {
            return mRunLevel == "debug" || debugMode;
        }
        public static bool isQACMode()
        {
            return mRunLevel == "qac";
        }
        public static bool forcedLogsEnabled()
        {
            return Global.forceLogs;
        }

        /// <summary>
        /// Null or empty input comes back unchanged. The result can be up to maxLength + 3
        /// characters: "Intercom" with maxLength 5 gives "Inter...". A negative maxLength makes
        /// Substring throw.
        /// </summary>
        public static string truncateWithDots(string str, int maxLength)
        {
            // Controlla se la stringa è null o vuota
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // Se la lunghezza della stringa è maggiore della lunghezza massima
            // la tronca e aggiunge i puntini di sospensione
            if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength) + "...";
            }

            // Altrimenti ritorna la stringa così com'è
            return str;
        }

        public static void GoToSite(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        /// <summary>
        /// Deletes every file under targetDir, including files in subfolders, but leaves the folder
        /// tree in place. The read-only flag is cleared first because File.Delete throws on
        /// read-only files. Returns false if an exception stops the loop, and files after the
        /// failing one are left on disk.
        /// </summary>
        internal static bool DeleteDirectoryContents(string targetDir)
        {
            bool result = true;
            try {
                // Elimina tutti i file nella directory (incluse sottodirectory)
                string[] files = Directory.GetFiles(targetDir, "*", SearchOption.AllDirectories);
                foreach (string file in files) {
                    // GetFiles lists only files, so the directory branch is reached only if an
                    // entry changed between the listing and this check.
                    if (File.Exists(file)) {
                        FileAttributes attributes = File.GetAttributes(file);
                        if (attributes.HasFlag(FileAttributes.ReadOnly)) {
                            try { File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly); }
                            catch (Exception e) { Logger.log(e.StackTrace); }
                        }
                        File.Delete(file);
                    }
                    else if (Directory.Exists(file))
                    {
                        // Elimina tutti le directory nella directory (incluse sottodirectory)
                        result &= Global.DeleteDirectory(file);
                    }
                }
            }
            catch (Exception ex) {
                Logger.log(ex.StackTrace);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Read-only flags are cleared on every file first because a recursive Directory.Delete
        /// fails on a read-only file. The result is logged whether or not the delete succeeded.
        /// </summary>
        internal static bool DeleteDirectory(string targetDir)
        {
            bool result = true;
            try {
                // Elimina tutti i file nella directory (incluse sottodirectory)
                string[] files = Directory.GetFiles(targetDir, "*", SearchOption.AllDirectories);
                foreach (string file in files) {
                    if (File.Exists(file)) {
                        FileAttributes attributes = File.GetAttributes(file);
                        if (attributes.HasFlag(FileAttributes.ReadOnly)) {
                            try { File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly); }
                            catch (Exception e) { Logger.log(e.StackTrace); }
                        }
                    }
                }

                
                Directory.Delete(targetDir, true);
            }
            catch (Exception ex) {
                Logger.log(ex.StackTrace);
                result = false;
            }
            Logger.log($"Deleting directory: {targetDir}, result: {result}");
            return result;
        }

        /// <summary>
        /// The name must match the manifest resource name, which is the default namespace, the
        /// folder and the file name joined by dots. An unknown name gives a null stream and a
        /// NullReferenceException on Length.
        /// </summary>
        private static void addSingleFont(string fontfilename)
        {
            string fontFullName = fontfilename;

            Stream fontStream = Assembly.GetExecutingAssembly()
                                .GetManifestResourceStream(fontFullName);
            // The font file is not in the tree: the designers' "Dosis" then falls back to the default font.
            if (fontStream == null)
            {
                Logger.log("Embedded font " + fontFullName + " not found");
                return;
            }

            // The font bytes are copied to unmanaged memory because both registrations below take
            // a pointer. AddFontMemResourceEx makes the font available to GDI-drawn text, and
            // AddMemoryFont makes it available to GDI+.
            IntPtr data = Marshal.AllocCoTaskMem((int)fontStream.Length);
            byte[] fontdata = new byte[fontStream.Length];
            fontStream.Read(fontdata, 0, (int)fontStream.Length);
            Marshal.Copy(fontdata, 0, data, (int)fontStream.Length);
            uint cFonts = 0;
            try
            {
                AddFontMemResourceEx(data, (uint)fontdata.Length, IntPtr.Zero, ref cFonts);
            }
            catch (EntryPointNotFoundException)
            {
                // Without gdi32 (Mono) GDI+ alone draws the font.
            }
            PrivateFonts.AddMemoryFont(data, (int)fontStream.Length);

            fontStream.Close();
            // data is not freed: PrivateFonts reads the font from it for as long as it is in use.
        }

        public static void loadFontCollection()
        {
            addSingleFont("BrinoRex.Fonts.Dosis-Regular.ttf");
        }

        /// <summary>
        /// Sets the small icon to one built from a blank 1x1 bitmap. Reading f.Handle creates the
        /// window handle if it does not exist yet.
        /// </summary>
        public static void HideTitlebarIcon(System.Windows.Forms.Form f, bool forceTitle=true)
        {
            // Remove icon
            using (var bitmap = new System.Drawing.Bitmap(1, 1))
            {
                // Declare an HICON and set its value to the HICON of the bitmap.
                var hicon = bitmap.GetHicon();
                // Send a WM_SETICON message to set the form's icon to the transparent icon.
                SendMessage(f.Handle, WM_SETICON, (IntPtr)ICON_SMALL, hicon);
            }

            if (forceTitle)
            {
                string executingMode = Global.getRunLevel();
                string suffix = "";
                if (executingMode.Equals("debug"))
                {
                    suffix = " [DEBUG]";
                }
                else if (executingMode.Equals("qac"))
                {
                    suffix = " [QAC]";
                }
                else
                {
                    suffix = "";
                }
                f.Text = "NorviDor Installer Tools " + T.getText("STR_VERSION") + " " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() + suffix;
            }
        }
        public class SystemInfoUtils
        {

            // Metodo per ottenere informazioni sul sistema operativo e sull'hardware
            public static void GetSystemInfo()
            {
            }

            // Metodo per ottenere informazioni sulla CPU
            public static void GetProcessorInfo()
            {

                // Apri la chiave di registro per le informazioni sulla CPU
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

                // Ottieni il nome della CPU
                if (key != null)
                {
                    if (key.GetValue("ProcessorNameString") != null)
                    {
                        Logger.log(key.GetValue("ProcessorNameString").ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Site.DesignMode is set only on the control that is sited, so the parent chain is walked.
        /// The LicenseManager check covers constructors, where Site is not yet assigned.
        /// </summary>
        public static bool IsDesignerHosted(Control ctrl)
        {
            // Controlla se è in modalità design
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return true;
            }

            // Controlla nei genitori
            while (ctrl != null)
            {
                if (ctrl.Site != null && ctrl.Site.DesignMode)
                    return true;
                ctrl = ctrl.Parent;
            }
            return false;
        }


        /*
         * returns:
         * StatiEnum = INSTALLER_CHANGES_DENIED_INSTALLER_DISABLED -> l'installer che ha acquisito la sessione ha azzerato i flag delle modifiche:
         *      l'installer attuale deve uscire
         * StatiEnum = INSTALLER_CHANGES_DENIED_INSTALLER_NOT_AUTORIZED -> l'utente che ha cliccato su start non ha i permessi per modificare l'impianto che ha attualmente la sessione aperta
         *      l'installer attuale deve restare in attesa del cambio di sessione
         * StatiEnum = INSTALLER_CHANGES_ALLOWED -> l'istaller può fare modifiche
         * il valore di ritorno è solo nel caso FendaTia.BelbedexHttp.BelbedexCloudShare.getInstance().CanInstallerMakeChanges() == FendaTia.BelbedexHttp.BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.ING
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static int canInstallerMakeChanges()
        {
            // The default is allowed. When not logged in, when there is no share instance, or when
            // the project UID is empty, no cloud check is made. A status other than undefined, ING
            // or FAIL also leaves the result as allowed. INSTALLER_CHANGES_UNKNOWN_TIMEOUT is
            // never returned here.
            int retVal = INSTALLER_CHANGES_ALLOWED;
            if (Global.BelbedexCloudLoggedIn && BelbedexCloudShare.getInstance() != null && Global.IsCallMeManagerSupportEnabled() && Project.Instance.getProjectSettigs().getNorviDorUID() != "")
            {
                FendaTia.BelbedexHttp.BelbedexCloudShare.InstallerTransferStatus transferStatus = BelbedexCloudShare.getInstance().CanInstallerMakeChangesEx();
                if (transferStatus.status == FendaTia.BelbedexHttp.BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.undefined || transferStatus.status == FendaTia.BelbedexHttp.BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.ING)
                {
                    // This is exact string equality, so an email that differs only in letter case
                    // counts as a different installer.
                    if (transferStatus.currentInstaller == Models.Instance.ModelApplication.BelbedexCloudUser.email)
                    {
                        if (transferStatus.installerEnabled)
                            retVal = Global.INSTALLER_CHANGES_ALLOWED;
                        else
                            retVal = Global.INSTALLER_CHANGES_DENIED_INSTALLER_DISABLED;
                    }
                    else
                        retVal = Global.INSTALLER_CHANGES_DENIED_INSTALLER_NOT_AUTHORIZED;
                }
                else if (transferStatus.status == FendaTia.BelbedexHttp.BelbedexCloudShare.InstallerTransferStatus.eInstallerTransferStatus.FAIL)
                    retVal = Global.INSTALLER_CHANGES_DENIED_INSTALLER_NOT_AUTHORIZED;
            }
            return retVal;
        }

        /// <summary>
        /// These are the codes returned by canInstallerMakeChanges, and callers compare against
        /// these numbers.
        /// </summary>
        public const int INSTALLER_CHANGES_DENIED_INSTALLER_DISABLED = 0;
        public const int INSTALLER_CHANGES_DENIED_INSTALLER_NOT_AUTHORIZED = 1;
        public const int INSTALLER_CHANGES_ALLOWED = 2;
        public const int INSTALLER_CHANGES_UNKNOWN_TIMEOUT = 3;

        public static countryInfo getCurrentCountry()
        {
            System.Globalization.RegionInfo region = RegionInfo.CurrentRegion;
            return new countryInfo(region);
        }
        
        /// <summary>
        /// An empty "language" setting falls back to the installed UI culture. A name that is not a
        /// valid culture makes the CultureInfo constructor throw.
        /// </summary>
        public static string getCurrentLanguage(bool displayName=true)
        {
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InstalledUICulture;
            string language = SharedGlobal.SettingsManager.GetAppSetting<string>("language");
            if (language != "")
                cultureInfo = new CultureInfo(language);
            if (displayName)
                return cultureInfo.DisplayName;
            else
                return cultureInfo.ToString();
        }

        /// <summary>
        /// Esci dal programma
        /// </summary>
        /// <param name="v"></param>
        /// <returns>Esce se il valore passato e true</returns>
        public static bool Exit(int v, bool forced = false, bool restart=false)
        {
            // isExiting is set before the prompt so other handlers can tell that shutdown has
            // started. Answering No discards the pending changes and the exit still goes ahead,
            // because the prompt offers no cancel.
            bool canbeClosed = false;
            Debug.WriteLine("EXIT TRIGGERED");
            isExiting = true;
            //if exit is not forced
            if (!forced)
            {
                //check for the configuration pending changes
                if (Project.Instance != null && Project.Instance.hasPendingChanges && Project.Instance.getProjectSettigs().configAvailable)
                {
                    //show the confirmation dialog to commit changes on exit
                    if (System.Windows.Forms.MessageBox.Show(T.getText("STR_WARNING_PROJECT_HAS_PENDING_CHANGES"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        //commit the changes
                        Project.Instance.commit();
                    //continue exit
                    canbeClosed = true;
                }
                else
                    canbeClosed = true;
            }
            else
                canbeClosed = true;

            if (canbeClosed)
            {
                // The project closing hook runs before the main form is disposed and before logs
                // and UPTK are shut down.
                if (Project.Instance != null)
                    Project.Instance.onProgramClosing();
                
                if (frmMain.instance != null)
                {
                    frmMain.instance.Dispose();
                }


                USharpShared.Logger.closeLogs();


                // UPTK shutdown gets at most one second. If it finished in time, there is an extra
                // 500 ms pause. Wait blocks the calling thread for up to about 1.5 s.
                Task shutdownTask = Task.Run(() => UPTKManager.Instance.UPTKShutDown(true));
                Task delayTask = Task.Delay(1000);
                Task.WhenAny(shutdownTask, delayTask).ContinueWith(t =>
                {
                    if (shutdownTask.IsCompleted)
                    {
                        Thread.Sleep(500);
                        Debug.WriteLine("Esco da UPTK");
                }
                    else
                        Logger.log("UPTK Stuck on exit.");
                }).Wait();

                if (restart)
                {
                    Thread.Sleep(500);
                    ProcessStartInfo Info = new ProcessStartInfo();
                    // The new instance is started through a hidden cmd that waits 3 s, giving this
                    // process time to exit first. Language and run level are passed on, for
                    // example "lang=it-IT runLevel=qac".
                    Info.Arguments = "/C timeout /T 3 /NOBREAK && \"" + Application.ExecutablePath + "\" lang=" + SharedGlobal.getApplicationLanguage().cultureInfo.ToString() + " runLevel=" + Global.getRunLevel();
                    Info.WindowStyle = ProcessWindowStyle.Hidden;
                    Info.CreateNoWindow = true;
                    Info.FileName = "cmd.exe";
                    Process.Start(Info);

                }

                // Environment.Exit does not return, so the return below is reached only when the
                // program was not closed.
                Environment.Exit(v);
            }
            else
                Global.isExiting = false;
            return canbeClosed;
        }

        public static void improveGridView(DataGridView dgv)
        {
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.EnableResizing;
            // DoubleBuffered is not public, so it is set through reflection. This is skipped in
            // Remote Desktop sessions.
            if (!SystemInformation.TerminalServerSession)
            {
                // improve performances
                typeof(DataGridView).InvokeMember("DoubleBuffered",
                BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic,
                null, dgv, new object[] { true });
            }
        }

        /// <summary>
        /// The caller gets control back at the first await; the task ends once the site is linked.
        /// It acts only when logged in with a project whose systemId is above
        /// 0. It creates the share the first time and otherwise updates its UID.
        /// </summary>
        internal static async Task EnforceBelbedexCloud()
        {
            if(Global.BelbedexCloudLoggedIn && Project.Instance != null && Project.Instance.getProjectSettigs() != null && Project.Instance.getProjectSettigs().systemId > 0)
            {
                if(BelbedexCloudShare.getInstance() == null)
                {
                    await BelbedexCloudShare.Create(Models.Instance.ModelApplication.BelbedexCloudUser, Project.Instance.getProjectSettigs().getNorviDorUID(), Project.Instance.getProjectSettigs().projectName);
                }
                else
                {
                    await BelbedexCloudShare.getInstance().SetNorviDorUID(Project.Instance.getProjectSettigs().getNorviDorUID(), ConfigurationManager.getSiteName());
                }
            }
        }

        /// <summary>
        /// This always returns true, so in canInstallerMakeChanges the UID check is the only
        /// project-level gate.
        /// </summary>
        internal static bool IsCallMeManagerSupportEnabled()
        {
            return true;
        }
    }
}
