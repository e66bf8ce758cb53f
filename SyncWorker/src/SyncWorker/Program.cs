/*
 * Entry point of a hidden WinForms process that performs one cloud sync and then starts a command.
 * Main builds an invisible NorviDorConfigSync form and runs the message loop; its Load handler
 * calls RunAppLogic. RunAppLogic unpacks the parameters from args[0], loads translations, sets the
 * language and calls ManageBelbedexCloudSync on that same form. On success it starts the launch
 * command and exits with 0. If the sync or the setup fails, it shows an error box and exits with
 * -1; if the launch fails, it exits with -1 without a box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

using USharpShared;
using static USharpShared.SharedUtils;
using SyncWorker;
using ZalneTro;
using System.Globalization;

namespace SyncWorker
{
    class Program
    {

        /// <summary>
        /// WinForms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Abilita gli stili visuali
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Crea un'istanza del form ma non la mostra
            using (var hiddenForm = new NorviDorConfigSync())
            {
                hiddenForm.ShowInTaskbar = false;
                hiddenForm.WindowState = FormWindowState.Minimized;
                // The work runs from Load, so it executes on the UI thread after the message loop
                // has started.
                hiddenForm.Load += (s, e) =>
                {
                    // Nascondi immediatamente il form appena caricato
                    hiddenForm.Hide();

                    // Esegui il resto del codice all'interno dell'evento Load
                    RunAppLogic(args, hiddenForm);
                };

                // Avvia il message loop (necessario per Application.Exit)
                Application.Run(hiddenForm);
            }
        }

        private static void RunAppLogic(string[] args, NorviDorConfigSync masterForm)
        {

            try
            {
                // read the input parameters
                SyncWorkerParams parameters = SyncWorkerInterchange.Unpack(args[0]);

                // All three translation loaders run before setLanguage and before the sync reads
                // any text through T.getText.
                SharedGlobal.languageSet = 1;
                USharpShared.ResourceStringLoader.LoadTranslations();
                SyncWorker.ResourceStringLoader.LoadTranslations();
                ZalneTro.ResourceStringLoader.LoadTranslations();
                SharedGlobal.setLanguage(new CultureInfo(parameters.Language));

                parameters.UPTKVersion = "11.03";
                parameters.SCLVersion = "3.5.2";
                parameters.NorvidorUID = "1762255839802";

                // This returns true only when the worker has reported ERR_OK.
                if (masterForm.ManageBelbedexCloudSync(
                                                                            parameters.Family,
                                                                            parameters.NorvidorUID,
                                                                            parameters.UPTKVersion,
                                                                            parameters.SCLVersion,
                                                                            parameters.Username,
                                                                            parameters.Password,
                                                                            parameters.Environment,
                                                                            parameters.CloudRegion))
                {

                    try
                    {
                        string filename;
                        string arguments = "";

                        // Se la stringa inizia con "
                        if (parameters.LaunchCommand.StartsWith("\""))
                        {
                            // Example: for "\"C:\\Apps\\x.exe\" /s", closingQuote is 14, filename
                            // is C:\Apps\x.exe and arguments is "/s". Without a closing quote,
                            // IndexOf returns -1, Substring throws and the catch exits with -1.
                            int closingQuote = parameters.LaunchCommand.IndexOf('"', 1);
                            filename = parameters.LaunchCommand.Substring(1, closingQuote - 1);
                            arguments = parameters.LaunchCommand.Substring(closingQuote + 1).Trim();
                        }
                        else
                        {
                            // Parsing semplice fino al primo spazio
                            string[] parts = parameters.LaunchCommand.Split(new[] { ' ' }, 2);
                            // Everything after the program name becomes the arguments.
                            // For "tool.exe a b", the arguments are "a b".
                            filename = parts[0];
                            if (parts.Length > 1) arguments = parts[1].Trim();
                        }

                        // WorkingDirectory is the folder of filename; for a bare name it is empty,
                        // which leaves the current directory in effect.
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = filename,
                            Arguments = arguments,
                            UseShellExecute = true,
                            WorkingDirectory = Path.GetDirectoryName(filename),
                        };

                        // Avvia il processo
                        Process.Start(startInfo);
                    }
                    catch
                    {
                        // Any failure while parsing or starting the command exits with -1, even
                        // though the cloud data has already been uploaded.
                        Shutdown(-1);
                        return;
                    }


                    // The started process is not waited on; this process exits with 0 straight
                    // after starting it.
                    Shutdown(0);

                }
                else
                {
                    // Reached when the sync returned false; both texts come from the translations
                    // loaded above.
                    MessageBox.Show(USharpShared.T.getText("STR_CLOUD_SYNC_FAILED"),
                                                        USharpShared.T.getText("STR_ERROR"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Error);

                    Shutdown(-1);

                }

            }
            catch (Exception)
            {
                // Catches failures from unpacking, translation loading, an unknown culture name or
                // the sync call itself.
                MessageBox.Show(USharpShared.T.getText("STR_CLOUD_SYNC_FAILED"),
                                                        USharpShared.T.getText("STR_ERROR"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Error);

                Shutdown(-1);

            }
        }

        //Gentle shutdown
        static void Shutdown(int returnValue)
        {
            // Application.Exit closes the open forms. Its errors are ignored so that
            // Environment.Exit always runs and sets the exit code seen by whoever started this
            // process.
            try
            {
                //Close Form
                Application.Exit();
            }
            catch
            {
            }
            Environment.Exit(returnValue);
        }
    }
}
