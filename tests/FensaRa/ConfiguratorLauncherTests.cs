/*
 * Runs the launcher as a separate Mono process through LauncherDriver and checks what it printed
 * and how it started configurator.exe. Each test writes a throwaway configuration file in the temp
 * folder. It may copy configurator.exe from the output folder into a version subfolder. It passes
 * a log path in an environment variable; the started configurator records its tab-separated
 * arguments there. A log that never appears means the configurator was never started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.FensaRa
{
    /// <summary>
    /// ConfiguratorLauncher's job, run as a user runs it: its own Main in a process whose exe folder
    /// is this output folder (LauncherDriver answers the prompt), the device stand-in reading the
    /// file's version, and the configurator stand-in recording how it was started.
    /// </summary>
    public class ConfiguratorLauncherTests
    {
        /// <summary>
        /// CodeBase read as a URI gives the folder of this test assembly, the output folder that
        /// also holds LauncherDriver.exe and configurator.exe.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ConfiguratorLauncherTests).Assembly.CodeBase).LocalPath);

        private static string writeConfiguration(string version, string password)
        {
            // The name has a space and a unique part, so the path needs quoting on the command
            // line and no two tests share a file.
            string file = Path.Combine(Path.GetTempPath(), "site " + Guid.NewGuid().ToString("N") + ".ccf");
            File.WriteAllText(file, "NORVIDOR_CONFIGURATION\nversion=" + version + "\npassword=" + password + "\ntimestamp=1700000000\nsystemid=1690000000\n");
            return file;
        }

        private static void installConfigurator(string version)
        {
            // The configurator is looked up per version under the output folder; true lets the
            // copy overwrite one left by an earlier test.
            string dir = Path.Combine(Bin, version, "Configurator");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Bin, "configurator.exe"), Path.Combine(dir, "configurator.exe"), true);
        }

        /// <summary>Runs the launcher on the file, typing the passwords in turn; returns what it showed.</summary>
        private static string runLauncher(string file, string log, params string[] passwords)
        {
            // The passwords are joined with spaces as given, so each carries its own quoting; the
            // first test passes a quoted password with an escaped quote inside.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "LauncherDriver.exe") + "\" \"" + file + "\" " + string.Join(" ", passwords));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["CONFIGURATOR_STUB_LOG"] = log;
            // MONO_IOMAP=all makes Mono ignore case in paths. LANG fixes the locale, which appears
            // as --lang en_US in the log.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            using (Process p = Process.Start(psi))
            {
                // Output is read asynchronously before the wait, so a full pipe buffer cannot
                // stall the child while this thread waits for it to exit.
                System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
                bool ended = p.WaitForExit(60000);
                if (!ended)
                    p.Kill();
                Assert.True(ended, "launcher did not end");
                Assert.True(output.Wait(10000), "launcher output did not end");
                return output.Result;
            }
        }

        private static string waitForLog(string log)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, because the configurator may
            // write its log after the launcher has exited; gives null if the log never appears.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllText(log).TrimEnd() : null;
        }

        [Fact]
        public void RightPasswordStartsTheConfiguratorOfTheFileVersion()
        {
            installConfigurator("3.1.0");
            string file = writeConfiguration("3.1.0", "se\"cret");
            string log = Path.GetTempFileName();
            // Only a free unique name is wanted: the file is deleted, so its later existence shows
            // that the configurator ran.
            File.Delete(log);

            string shown = runLauncher(file, log, "\"se\\\"cret\"");

            Assert.Equal("", shown);
            // The log separates arguments with tabs, so the password is checked with its embedded
            // quote intact.
            Assert.Equal(string.Join("\t", "--mode", "edit_connect", "--cmd", "load_enc", "--src", file, "--lang", "en_US", "--password", "se\"cret"), waitForLog(log));
        }

        [Fact]
        public void WrongPasswordShowsTheSecurityErrorAndAsksAgain()
        {
            installConfigurator("3.1.0");
            string file = writeConfiguration("3.1.0", "good");
            string log = Path.GetTempFileName();
            File.Delete(log);

            string shown = runLauncher(file, log, "bad", "good");

            Assert.Equal("MESSAGE Error: Unable to tell the version of this configuration file. Either the file is corrupted, or you are using a wrong password.", shown.Trim());
            Assert.EndsWith("--password\tgood", waitForLog(log));
            // The extra wait gives a second, unwanted configurator start time to add a line before
            // the single-line check.
            Thread.Sleep(500);
            Assert.Single(File.ReadAllLines(log));
        }

        [Fact]
        public void VersionWithoutConfiguratorIsNotInstalled()
        {
            string file = writeConfiguration("7.7.7", "good");
            string log = Path.GetTempFileName();
            File.Delete(log);

            string shown = runLauncher(file, log, "good");

            Assert.Equal("MESSAGE Error: To edit this file, please add NorviDor version 7.7.7 support to NorviDor Installer Tools.", shown.Trim());
            Assert.False(File.Exists(log));
        }
    }
}
