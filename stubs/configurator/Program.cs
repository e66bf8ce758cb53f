// STAND-IN for the external NorviDor configurator (<version>\Configurator\configurator.exe), which
// ConfiguratorLauncher and BrinoRex start. It has no window: it records each start (its
// arguments) and does the file work of the command it was given:
//   --cmd new      --src F --result R : writes a new configuration to F and the return file R
//   --cmd load_enc --src F [--password P] [--result R] : opens F if P, else the password the user types
//                                        (CONFIGURATOR_STUB_PASSWORD), is its password (otherwise exit 1,
//                                        nothing written); with --result it saves F with a new timestamp and writes R
// With --result the saved configuration is also written to a temporary file of its own, whose path
// the return file gives (BrinoRex copies that file into the project).
// Configuration files use the plain format of the device stand-in (stubs/uptk/uptk_stub.c):
// "NORVIDOR_CONFIGURATION" then version=, password=, timestamp=, systemid= lines.
// The return file holds, separated by "\r": the installer password (hex of the password XOR the
// key ConfigurationModel decodes it with), the saved configuration's path, its timestamp and its creation
// timestamp (the system id).
// Starts are appended to configurator.log beside this exe, or to the file named by the
// CONFIGURATOR_STUB_LOG environment variable: one line per start, the arguments separated by tabs.
// The password of a new configuration is the --password argument, else "installer".
// The IPerCloud (avatar) nodes a user adds in the configurator come from CONFIGURATOR_STUB_AVATAR_NODES
// (device MACs separated by commas) and CONFIGURATOR_STUB_AVATAR_TEST_MODE=1: the saved configuration gets
// them as "avatarnodes=" and "avatartestmode=1" lines; other lines of a loaded configuration are kept.
// The saved configuration records the cloud environment and region it is made for (--env, --region) as
// "env=" and "region=" lines, and the PC network settings a user enters from CONFIGURATOR_STUB_PC_<NAME>
// variables as "pc<name>=" lines (ADDRESSING dhcp or static, IP, NETMASK, GATEWAY, DNS, LANGUAGE, TIMEZONE).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ConfiguratorStandIn
{
    static class Program
    {
        private const string xorKey = "XOR_KEY_PLACEHOLDER";

        static int Main(string[] args)
        {
            string log = Environment.GetEnvironmentVariable("CONFIGURATOR_STUB_LOG");
            if (string.IsNullOrEmpty(log))
                log = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar)), "configurator.log");
            File.AppendAllText(log, string.Join("\t", args) + Environment.NewLine);

            Dictionary<string, string> opt = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                opt[args[i]] = args[i + 1];
            string cmd, src, result, password;
            opt.TryGetValue("--cmd", out cmd);
            opt.TryGetValue("--src", out src);
            opt.TryGetValue("--result", out result);
            opt.TryGetValue("--password", out password);
            if (src == null)
                return 1;

            Dictionary<string, string> cfg;
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (cmd == "new")
            {
                cfg = new Dictionary<string, string>();
                cfg["version"] = "3.1.0";
                cfg["password"] = password ?? "installer";
                cfg["systemid"] = now.ToString();
            }
            else if (cmd == "load_enc")
            {
                cfg = read(src);
                if (cfg == null || cfg["password"] != (password ?? Environment.GetEnvironmentVariable("CONFIGURATOR_STUB_PASSWORD")))
                    return 1;
                if (result == null)
                    return 0;
            }
            else
                return 1;

            cfg["timestamp"] = now.ToString();
            string nodes = Environment.GetEnvironmentVariable("CONFIGURATOR_STUB_AVATAR_NODES");
            if (!string.IsNullOrEmpty(nodes))
                cfg["avatarnodes"] = nodes;
            if (Environment.GetEnvironmentVariable("CONFIGURATOR_STUB_AVATAR_TEST_MODE") == "1")
                cfg["avatartestmode"] = "1";
            foreach (string key in new[] { "env", "region" })
                if (opt.ContainsKey("--" + key))
                    cfg[key] = opt["--" + key];
            foreach (System.Collections.DictionaryEntry v in Environment.GetEnvironmentVariables())
                if (((string)v.Key).StartsWith("CONFIGURATOR_STUB_PC_"))
                    cfg["pc" + ((string)v.Key).Substring(21).ToLowerInvariant()] = (string)v.Value;
            write(src, cfg);
            if (result != null)
            {
                // The saved copy the return file names is the configurator's own temporary file.
                string saved = Path.Combine(Path.GetTempPath(), "configurator-" + Guid.NewGuid().ToString("N") + ".ccf");
                write(saved, cfg);
                File.WriteAllText(result, encode(cfg["password"]) + "\r" + saved + "\r" + cfg["timestamp"] + "\r" + cfg["systemid"]);
            }
            return 0;
        }

        static Dictionary<string, string> read(string path)
        {
            if (!File.Exists(path))
                return null;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != "NORVIDOR_CONFIGURATION")
                return null;
            Dictionary<string, string> cfg = new Dictionary<string, string> { { "version", "" }, { "password", "" }, { "systemid", "0" } };
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    cfg[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return cfg;
        }

        static void write(string path, Dictionary<string, string> cfg)
        {
            StringBuilder sb = new StringBuilder("NORVIDOR_CONFIGURATION\nversion=" + cfg["version"] + "\npassword=" + cfg["password"] +
                "\ntimestamp=" + cfg["timestamp"] + "\nsystemid=" + cfg["systemid"] + "\n");
            foreach (KeyValuePair<string, string> kv in cfg)
                if (kv.Key != "version" && kv.Key != "password" && kv.Key != "timestamp" && kv.Key != "systemid")
                    sb.Append(kv.Key + "=" + kv.Value + "\n");
            File.WriteAllText(path, sb.ToString());
        }

        static string encode(string pwd)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pwd.Length; i++)
                sb.Append(((int)(pwd[i] ^ xorKey[i % xorKey.Length])).ToString("X2"));
            return sb.ToString();
        }
    }
}
