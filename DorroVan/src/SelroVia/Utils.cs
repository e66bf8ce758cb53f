using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SelroVia
{
    /// <summary>
    /// Cloud environment the tool works against, set from the start parameter CloudEnvironment
    /// ("debug", "release" or "qac").
    /// </summary>
    public enum eRuntimeDataLevel
    {
        RELEASE,
        DEBUG,
        QAC
    }

    /// <summary>
    /// Helpers shared by the updater: the log facade, data folder, runtime level, network
    /// interfaces, keep-awake and registry access.
    /// </summary>
    public static class Utils
    {
        private static eRuntimeDataLevel m_runtimeDataLevel = eRuntimeDataLevel.RELEASE;

        public static Log Logger { get; } = new Log();

        public static string ApplicationDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belbedex", "NorvidorUpdater"); }
        }

        #region Log
        public static void LogN(string text)
        {
            Logger.Write(text, Log.eVerbosity.V_INFO);
        }

        public static void LogV(string text)
        {
            Logger.Write(text, Log.eVerbosity.VERBOSED);
        }

        public static void LogException(Exception ex)
        {
            Logger.Write("EXCEPTION: " + ex, Log.eVerbosity.DEBUG);
        }
        #endregion

        #region Runtime level
        public static void SetCurrentRuntimeDataLevel(eRuntimeDataLevel level)
        {
            m_runtimeDataLevel = level;
        }

        public static eRuntimeDataLevel GetCurrentRuntimeDataLevel()
        {
            return m_runtimeDataLevel;
        }

        /// <summary>
        /// "debug" and "qac" (any case) give their level; anything else is RELEASE.
        /// </summary>
        public static eRuntimeDataLevel ToRuntimeDataLevel(this string cloudEnvironment)
        {
            switch ((cloudEnvironment ?? string.Empty).ToLowerInvariant())
            {
                case "debug":
                    return eRuntimeDataLevel.DEBUG;
                case "qac":
                    return eRuntimeDataLevel.QAC;
                default:
                    return eRuntimeDataLevel.RELEASE;
            }
        }

        /// <summary>
        /// The start-parameter spelling of the level: "release", "debug" or "qac".
        /// </summary>
        public static string GetValue(this eRuntimeDataLevel level)
        {
            return level.ToString().ToLowerInvariant();
        }
        #endregion

        #region Network
        public class NetworkInterfaceData
        {
            public IPAddress IpAddress { get; set; }
            public IPAddress SubnetMask { get; set; }
            public PhysicalAddress MacAddress { get; set; }
        }

        /// <summary>
        /// One entry per IPv4 address of every interface that is up, and of the loopback one, as
        /// the adapter lists the installer tools offer (FensaRa's InterfaceDefinition): there the
        /// loopback, which has no hardware address, is 00:00:00:00:00:00.
        /// </summary>
        public static List<NetworkInterfaceData> GetActiveNetworkInterfaces()
        {
            List<NetworkInterfaceData> result = new List<NetworkInterfaceData>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool isLoopback = nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                if (nic.OperationalStatus != OperationalStatus.Up && !isLoopback)
                    continue;

                PhysicalAddress mac = nic.GetPhysicalAddress();
                if (mac.GetAddressBytes().Length == 0)
                    mac = new PhysicalAddress(new byte[6]);
                foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        result.Add(new NetworkInterfaceData
                        {
                            IpAddress = addr.Address,
                            SubnetMask = addr.IPv4Mask,
                            MacAddress = mac
                        });
                    }
                }
            }
            return result;
        }

        public static IPAddress GetNetworkAddress(IPAddress ip, IPAddress mask)
        {
            byte[] ipBytes = ip.GetAddressBytes();
            byte[] maskBytes = mask.GetAddressBytes();
            if (ipBytes.Length != maskBytes.Length)
                throw new ArgumentException("IP address and subnet mask lengths do not match");

            byte[] net = new byte[ipBytes.Length];
            for (int i = 0; i < net.Length; i++)
            {
                net[i] = (byte)(ipBytes[i] & maskBytes[i]);
            }
            return new IPAddress(net);
        }
        #endregion

        public static bool TimeElapsed(DateTime start, TimeSpan timeout)
        {
            return (DateTime.Now - start) >= timeout;
        }

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        private static extern uint NativeSetThreadExecutionState(uint esFlags);

        /// <summary>
        /// ES_CONTINUOUS | ES_SYSTEM_REQUIRED (| ES_AWAYMODE_REQUIRED) keeps the PC awake;
        /// ES_CONTINUOUS alone clears it. Returns the previous state.
        /// </summary>
        public static uint SetThreadExecutionState(uint esFlags)
        {
            return NativeSetThreadExecutionState(esFlags);
        }

        public static class SystemRegistryManager
        {
            /// <summary>
            /// hive is the raw HKEY value, e.g. 0x80000001 for HKEY_CURRENT_USER. Returns null when
            /// the key or value does not exist.
            /// </summary>
            public static string ReadRegKeyStringValue(uint hive, string key, string name)
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)hive), RegistryView.Default))
                using (RegistryKey sub = root.OpenSubKey(key))
                {
                    return sub?.GetValue(name) as string;
                }
            }

            public static void WriteRegKeyStringValue(uint hive, string key, string name, string data)
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)hive), RegistryView.Default))
                using (RegistryKey sub = root.CreateSubKey(key))
                {
                    sub.SetValue(name, data, RegistryValueKind.String);
                }
            }
        }
    }
}
