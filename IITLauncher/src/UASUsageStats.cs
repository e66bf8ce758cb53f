using System;
using System.Net;
using FensaRa.Uptk;
using System.IO;
using USharpShared;
using System.Management;
using System.Globalization;
using System.Windows.Forms;

namespace IITLauncher
{
    public class UASUsageStats
    {
        private static string mStatsUrl = SharedGlobal.SettingsManager.GetAppSetting<string>("usageStatsUrl");

        public static void pushUsageStats(string tool, string version, string op="START")
        {
            // Every exception from request, data gathering or response is caught below, including
            // WMI errors that getSystemInfo lets through.
            try
            {

                // make the http POST
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(mStatsUrl);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    // create the sample
                    string os;
                    string arch;

                    // Seconds since the Unix epoch, truncated to int; for example, 90061.7 seconds
                    // becomes "90061".
                    string timestamp = ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString() ?? "";
                    string pcid = ThumbPrint.Value();
                    string country = getCurrentCountry();
                    string language = getCurrentLanguage();
                    string dotnetver = Environment.Version.ToString();
                    getSystemInfo(out os, out arch);
                    string screenSize = Screen.PrimaryScreen.Bounds.Width.ToString() + "x" + Screen.PrimaryScreen.Bounds.Height.ToString();
                    string ip = "0.0.0.0";

                    // Values are inserted without escaping, so they must contain no quotes or
                    // backslashes for the body to stay valid JSON.
                    string json = "{\"timestamp\":\"" + timestamp + "\","
                                + "\"pc_uid\":\"" + pcid + "\","
                                + "\"country\":\"" + country + "\","
                                + "\"language\":\"" + language + "\","
                                + "\"os\":\"" + os + "\","
                                + "\"arch\":\"" + arch + "\","
                                + "\"dotnetver\":\"" + dotnetver + "\","
                                + "\"screen_size\":\"" + screenSize + "\","
                                + "\"tool\":\"" + tool + "\","
                                + "\"version\":\"" + version + "\","
                                + "\"op\":\"" + op + "\","
                                + "\"ip\":\"" + ip + "\"}";

                    streamWriter.Write(json);
                }

                // Reading the response completes the exchange; its content is discarded.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                }
            }
            catch
            {
            }
        }

        private static string getCurrentCountry()
        {
            // The English region name for the current region, such as "United States".
            return System.Globalization.RegionInfo.CurrentRegion.EnglishName;
        }

        /// <summary>
        /// With the default true this returns the three-letter ISO code of the installed UI
        /// culture, such as "eng". With false it returns the culture name, such as "en-US".
        /// </summary>
        private static string getCurrentLanguage(bool displayName = true)
        {
            CultureInfo curCulture = CultureInfo.InstalledUICulture;
            if (displayName)
                return curCulture.ThreeLetterISOLanguageName;
            else
                return CultureInfo.InstalledUICulture.ToString();
        }

        private static void getSystemInfo(out string os, out string arch)
        {
            os = "UNKNOWN";
            arch = "UNKNOWN";
            // If several rows are returned, the last one wins; if none, or where there is no WMI
            // (Mono), both stay "UNKNOWN".
            try
            {
                ManagementObjectSearcher myOperatingSystemObject = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                myOperatingSystemObject.Get();
                foreach (ManagementObject managementObject in myOperatingSystemObject.Get())
                {
                    os = managementObject["Caption"].ToString();
                    arch = managementObject["OSArchitecture"].ToString();
                }
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}
