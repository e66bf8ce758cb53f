using System;
using System.IO;
using SelroVia;

namespace DorroVan.FileTransfer
{
    /// <summary>
    /// One firmware of an imported update file, kept in the store of the local FTP or TFTP server,
    /// plus the settings of those two servers (store folders and ports).
    /// </summary>
    public class FtpInformation
    {
        public enum ProtocolType
        {
            ftp,
            tftp
        }

        public const int DefaultFtpPort = 21;
        public const int DefaultTftpPort = 69;

        /// <summary>
        /// Ports tried after the default one, from 2121 to 2139; after the last the default comes back.
        /// </summary>
        private const int FirstAlternativeFtpPort = 2121;
        private const int AlternativeFtpPorts = 19;

        private const string ftpPortValueName = "ftpPort";

        /// <summary>
        /// The updater's settings key (App.SettingRegistryKey), repeated here so that this class
        /// does not need the WPF application class.
        /// </summary>
        private const string SettingRegistryKey = @"SOFTWARE\Belbedex\NorvidorUpdater";

        /// <summary>
        /// The port of this run; 0 means "not read yet" (then the saved one, or the default).
        /// </summary>
        private static int m_sessionFtpPort = 0;

        public string DestinationModel { get; set; }

        public string FileVersion { get; set; }

        /// <summary>
        /// True once the firmware was found in the update file, checked and copied into the store.
        /// </summary>
        public bool Tested { get; set; }

        /// <summary>
        /// Text shown in the details window: the firmware file and its checks, or the error.
        /// </summary>
        public string FupDetails { get; set; }

        /// <summary>
        /// Name of the firmware in the server store (the devices ask for it by this name).
        /// </summary>
        public string FileName { get; set; }

        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// The flex options of the model, sent by SetFlexConf; empty for models without them.
        /// </summary>
        public string FlexOptions { get; set; } = string.Empty;

        public override string ToString()
        {
            return DestinationModel + " - " + FileVersion + (Tested ? "" : " (!)");
        }

        public static string GetLocalServerPath(ProtocolType protocol)
        {
            return Path.Combine(Utils.ApplicationDataPath, protocol == ProtocolType.ftp ? "FtpStore" : "TftpStore");
        }

        public static int GetLocalServerPort(ProtocolType protocol)
        {
            if (protocol == ProtocolType.tftp)
            {
                return DefaultTftpPort;
            }

            if (m_sessionFtpPort == 0)
            {
                m_sessionFtpPort = ReadSavedFtpPort();
            }
            return m_sessionFtpPort;
        }

        /// <summary>
        /// Moves the FTP port to the next candidate, or back to the default. With sessionOnly the
        /// change holds for this run only; otherwise it is saved and the server takes it at the next
        /// start-up (this run keeps its port). Returns the new port.
        /// </summary>
        public static int ChangeFtpPort(bool resetToDefault, bool sessionOnly)
        {
            int current = sessionOnly ? GetLocalServerPort(ProtocolType.ftp) : ReadSavedFtpPort();
            int next = resetToDefault ? DefaultFtpPort : NextFtpPort(current);

            if (sessionOnly)
            {
                m_sessionFtpPort = next;
            }
            else
            {
                try
                {
                    Utils.SystemRegistryManager.WriteRegKeyStringValue(0x80000001u /* HKEY_CURRENT_USER */, SettingRegistryKey, ftpPortValueName, next.ToString());
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                }
            }
            return next;
        }

        private static int NextFtpPort(int current)
        {
            if (current >= FirstAlternativeFtpPort && current < FirstAlternativeFtpPort + AlternativeFtpPorts - 1)
            {
                return current + 1;
            }
            return current == DefaultFtpPort ? FirstAlternativeFtpPort : DefaultFtpPort;
        }

        private static int ReadSavedFtpPort()
        {
            try
            {
                string data = Utils.SystemRegistryManager.ReadRegKeyStringValue(0x80000001u /* HKEY_CURRENT_USER */, SettingRegistryKey, ftpPortValueName);
                if (int.TryParse(data, out int port) && port > 0 && port < 65536)
                {
                    return port;
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
            return DefaultFtpPort;
        }
    }
}
