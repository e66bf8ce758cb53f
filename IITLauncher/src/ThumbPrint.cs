using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace IITLauncher
{
    /// <summary>
    /// Anonymous id of this PC for the usage statistics: a hash of its processor, board and BIOS
    /// ids (WMI); the machine name stands in where WMI gives nothing.
    /// </summary>
    public class ThumbPrint
    {
        private static string mValue;

        public static string Value()
        {
            if (mValue == null)
            {
                string ids = wmi("Win32_Processor", "ProcessorId") + wmi("Win32_BaseBoard", "SerialNumber") + wmi("Win32_BIOS", "SerialNumber");
                if (ids == "")
                    ids = Environment.MachineName;
                using (SHA256 sha = SHA256.Create())
                {
                    mValue = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(ids))).Replace("-", "").Substring(0, 32);
                }
            }
            return mValue;
        }

        private static string wmi(string wmiClass, string property)
        {
            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass).Get())
                {
                    object v = mo[property];
                    if (v != null)
                        return v.ToString();
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
