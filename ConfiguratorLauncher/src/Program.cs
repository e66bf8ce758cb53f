/*
 * Opens one encrypted configuration file, named as the only command-line argument, in the
 * configurator that matches its version. Main sets mFileName, the UI language and the
 * translations, then loops on a password prompt. getConfigurationVersionOfFile asks the native
 * check for the file's version, and a non-empty tag leads to startConfiguratorProcess. That method
 * builds the command line and starts configurator.exe from a subfolder named after the version.
 * mFileName is shared state, so Main must set it before either method runs.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using UPTK_Extension;
using System.Globalization;
using USharpShared;
using ZalneTro;





namespace ConfiguratorLauncher
{
    static class Program
    {
        static String mFileName = "";

        

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A missing or extra argument, or a path that does not exist, ends the program
            // silently before any window is shown.
            if (args.Length != 1) // Need exactly 1 argument
                return;

            mFileName = args[0];
            if(File.Exists(mFileName) == false)
                return;

         
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Translations are registered before the language is read, and both happen before the
            // first T.getText call that builds the prompt.
            SharedGlobal.languageSet = 1;
            ResourceStringLoader.LoadTranslations();
            CultureInfo mLanguage = SharedGlobal.getCurrentLanguage().cultureInfo;
            SharedGlobal.setLanguage(mLanguage);


            frmStyledInputBox frmPopup = null;
            frmPopup = new frmStyledInputBox(T.getText("STR_TITLE"),T.getText("STR_DESCRIPTION"), "", true);
            // OK reads the file's version with the password given: none means a wrong password,
            // and the prompt comes back; otherwise the configurator of that version is started.
            while (frmPopup.ShowDialog() == DialogResult.OK)
            {
                String pwd = frmPopup.getText();
                String version = getConfigurationVersionOfFile(pwd);
                if (version == "")
                {
                    MessageBox.Show(T.getText("STR_SECURITY_ERROR"), T.getText("STR_ERROR"));
                    continue;
                }
                startConfiguratorProcess(version, pwd);
                break;
            }
        }

        /// <returns> "" for error, else the version tag</returns>
        public static String getConfigurationVersionOfFile(String pwd)
        {
            String sb;
            int result = UPTK_Extension_Wrapper.CheckNorviDorVersion(mFileName, pwd, out sb, Path.GetTempPath());
            // An empty string means the version could not be read. The native call returns the
            // version in sb and may write temporary data under the user's temp folder.
            return sb ?? "";
        }

        public static int startConfiguratorProcess(String version, string pwd)
        {
            int result = 0;

            CultureInfo mLanguage = SharedGlobal.getCurrentLanguage().cultureInfo;
            SharedGlobal.setLanguage(mLanguage);
            string languageToUse = mLanguage.Name.Replace("-", "_");
            // mLanguage.Name = "en-US"
            // SHOULD BE "en_US"

            String arguments = String.Format("--mode edit_connect --cmd load_enc --src \"{0}\" --lang \"{1}\"", mFileName, languageToUse);

            // Only these exact version tags get the password appended. Any other tag starts the
            // configurator with mode, file and language only.
            if (version == "2.0.0" || version == "2.0.1" || version == "2.1.0" || version == "2.1.1" || version == "2.1.2" || version == "2.1.3" || version == "2.2.0" || version == "3.0.0" || version == "3.1.0")
                arguments += " --password \"" + escapeQuotedArgument(pwd) + "\"";

            // For tag "3.1.0" the path is <startup folder>\3.1.0\Configurator\configurator.exe.
            // Process.Start does not wait, so after Main's break the launcher ends while the
            // configurator keeps running.
            if (File.Exists(Application.StartupPath + @"\" + version + "\\Configurator" + @"\" + "configurator.exe") == true)
            {
                Process.Start(Application.StartupPath + @"\" + version + "\\Configurator" + @"\" + "configurator.exe", arguments);
            }
            else
            {
                MessageBox.Show(T.getText("STR_IIT_NOT_INSTALLED", version,  "NorviDor Installer Tools"), T.getText("STR_ERROR"));
            }

            return result;


        }

        /// <summary>
        /// Quotes a value for a double-quoted Windows argument. A run of backslashes is counted and
        /// written only once the next character is known: doubled plus one before a quote,
        /// unchanged before any other character, and doubled at the end so it cannot escape the
        /// closing quote. For example, a\"b becomes a\\\"b, C:\x\ becomes C:\x\\, and null gives
        /// "".
        /// </summary>
        private static string escapeQuotedArgument(string value)
        {
            if (value == null)
                return "";

            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }


    }
}
