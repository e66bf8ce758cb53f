/*
 * Gzip-compresses a string and posts it as raw bytes to an endpoint built from the given
 * identifier, using a shared HTTP client. It returns the response body as text, or throws on a
 * non-success status. The nested classes describe a result with per-device entries, but the method
 * does not map its response onto them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FendaTia.BelbedexHttp
{
    public class BelbedexCloudSecurity
    {
        public static async Task<string> SetSiteDevicesList(string norvidorUID, string secureData)
        {
            var endPoint = $"callmeapi/private/set_site_devices_list/{norvidorUID}";

            byte[] compressedBytes;
            using (var memoryStream = new MemoryStream())
            {
                // The writer and gzip stream must be disposed before reading the bytes, because
                // disposal writes the final compressed block and footer; reading earlier would
                // give truncated gzip data.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                using (var writer = new StreamWriter(gzipStream))
                {
                    // StreamWriter's default UTF-8 encoding turns the text into bytes before
                    // compression.
                    await writer.WriteAsync(secureData);
                }
                // GZipStream closes the MemoryStream when it is disposed, but ToArray still
                // returns its contents after closing.
                compressedBytes = memoryStream.ToArray();
            }

            var content = new ByteArrayContent(compressedBytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync(endPoint, content);

            // Only the status code goes into the exception; the response body is not read on
            // failure.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Request failed with status code: {response.StatusCode}");

            return await response.Content.ReadAsStringAsync();
        }

        public class SetSiteDevicesResult
        {
            public bool Result { get; set; }
            public string Description { get; set; }
            public List<DeviceResult> Devices { get; set; }
        }

        public class DeviceResult
        {
            public string Mac { get; set; }
            public string Brand { get; set; }
            public string System { get; set; }
            public string Model { get; set; }
            public bool Result { get; set; }
            public int Reason { get; set; }
            public string Token { get; set; }
        }
    }
}
