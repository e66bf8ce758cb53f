using System.Threading.Tasks;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;

namespace FendaTia.BelbedexIpvHttp
{
    /// <summary>
    /// Device calls for the IP-video (NorviDor) sites.
    /// </summary>
    public class BelbedexCloudIpvDevice
    {
        /// <summary>
        /// Registers the NorviDor device in a site that was just created, so that the cloud finds
        /// the site by the device's UID. The request has no body; both ids travel in the path.
        /// </summary>
        public static async Task<JSONHttpResponse> CreateNewDeviceIntoUC(string siteId, string norvidorUID)
        {
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PutAsync("callmeapi/private/add_new_device/" + siteId + "/" + norvidorUID, null));
        }
    }
}
