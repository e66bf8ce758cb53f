using System;
using System.Reflection;
using System.Threading.Tasks;
using USharpShared;

namespace FendaTia.BelbedexHttp
{
    /// <summary>
    /// Diagnostic details of the client, written to the log once the site share is created.
    /// </summary>
    public class DiagnosticInfo
    {
        /// <summary>
        /// Runs in the background; the caller does not wait for it.
        /// </summary>
        public static Task Create()
        {
            return Task.Run(() =>
            {
                Assembly entry = Assembly.GetEntryAssembly();
                Logger.log("DiagnosticInfo: " + (entry != null ? entry.GetName().Name + " " + entry.GetName().Version : "") +
                           ", " + Environment.OSVersion + ", cloud " + BelbedexHttpClient.getBelbedexCloudServer() +
                           ", origin " + BelbedexHttpClient.getBelbedexHttpClientOrigin());
            });
        }
    }
}
