/*
 * Stores and fetches per-user data blobs on the cloud userdata path, each addressed by a string
 * key. BelbedexCloudBlob builds keys by joining a prefix to a site id, and lists the user's blobs
 * filtered by key substring. It also uploads, downloads as JObject, JArray, string or Stream, and
 * deletes single blobs. BelbedexBlob is one entry of the listing and reverses the key building to
 * recover the site id and its kind. The filter arrays copy the prefix values when the class
 * initializes, so reassigning a prefix later changes key building but not the filters.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.IO;
using FendaTia.JSONElements;
using USharpShared;

namespace FendaTia.BelbedexHttp
{
    public class BelbedexBlob
    {
        public string key { get; set; }
        public int size { get; set; }
        public string md5 { get; set; }
        public int creation_date { get; set; }

        /// <summary>
        /// Strips the first prefix found, checked in the order classic, IPV, extended, by dropping
        /// that many leading characters, so it assumes the key starts with the prefix. For example,
        /// "CallMeManagerIPV-42" gives "42". A key matching none of the three falls to the last
        /// branch, which drops the first 25 characters and throws if the key is shorter.
        /// </summary>
        public string getSiteId()
        {
            string ret = null;
            if(this.key.Contains(BelbedexCloudBlob.BLOB_KEY_PREFIX))
            {
                ret = this.key.Substring(BelbedexCloudBlob.BLOB_KEY_PREFIX.Length, this.key.Length - BelbedexCloudBlob.BLOB_KEY_PREFIX.Length);
            }
            else if (this.key.Contains(BelbedexCloudBlob.BLOB_IPV_KEY_PREFIX))
            {
                ret = this.key.Substring(BelbedexCloudBlob.BLOB_IPV_KEY_PREFIX.Length, this.key.Length - BelbedexCloudBlob.BLOB_IPV_KEY_PREFIX.Length);
            }
            else
            {
                ret = this.key.Substring(BelbedexCloudBlob.BLOB_TWOVOICE_EXTENDED_PREFIX.Length, this.key.Length - BelbedexCloudBlob.BLOB_TWOVOICE_EXTENDED_PREFIX.Length);
            }
            return ret;
        }

        /// <summary>
        /// None of the three prefixes contains another, so for a key built by the BelbedexCloudBlob
        /// getters exactly one of these checks is true.
        /// </summary>
        public bool isClassic2Voice()
        {
            return this.key.Contains(BelbedexCloudBlob.BLOB_KEY_PREFIX);
        }

        public bool is2VoiceExt()
        {
            return this.key.Contains(BelbedexCloudBlob.BLOB_TWOVOICE_EXTENDED_PREFIX);
        }

        public bool isNorviDor()
        {
            return this.key.Contains(BelbedexCloudBlob.BLOB_IPV_KEY_PREFIX);
        }
    }

    public class BelbedexCloudBlob
    {
        public static string BLOB_KEY_PREFIX = "CallMeManager-";
        public static string BLOB_IPV_KEY_PREFIX = "CallMeManagerIPV-";
        public static string BLOB_TWOVOICE_EXTENDED_PREFIX = "CallMeManagerTwoVoiceExt-";
        public static string IIT_PROJECT_LIST_KEY = "BrinoRex-Sites";
        public static string IIT_PROJECT_KEY = "BrinoRex-Site-";

        public static string[] CMMBlobFilter = new string[] { BLOB_KEY_PREFIX, BLOB_IPV_KEY_PREFIX, BLOB_TWOVOICE_EXTENDED_PREFIX };
        public static string[] IITBlobFilter = new string[] { IIT_PROJECT_LIST_KEY, IIT_PROJECT_KEY };

        /// <summary>
        /// Only the classic key takes a JSONSite; the other two take the raw id. For example,
        /// site_id "42" gives "CallMeManager-42", which getSiteId turns back into "42".
        /// </summary>
        public static string getBlobKeyFor(JSONSite site)
        {
            return BLOB_KEY_PREFIX + site.site_id;
        }
        public static string getIPVBlobKeyFor(string site_id)
        {
            return BLOB_IPV_KEY_PREFIX + site_id;
        }
        public static string getTwoVoiceExtendedBlobKeyFor(string site_id)
        {
            return BLOB_TWOVOICE_EXTENDED_PREFIX + site_id;
        }

        /// <summary>
        /// Logs the raw listing body, then keeps the blobs whose key contains any of the filter
        /// strings. The outer loop runs over the filters, so results are grouped in filter order,
        /// and a key containing two filter strings is added once per match. For example, with
        /// IITBlobFilter "BrinoRex-Site-7" matches only the second entry.
        /// </summary>
        public static async Task<List<BelbedexBlob>> GetUserBlobs(string[] appExtensionFilter)
        {
            List<BelbedexBlob> rawBlobs = null;
            List<BelbedexBlob> filteredBlobs = new List<BelbedexBlob>() ;


            HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/userdata/");
            Logger.log(await response.Content.ReadAsStringAsync());

            if (HttpStatusCode.OK == response.StatusCode)
            {
                rawBlobs = await response.Content.ReadAsAsync<List<BelbedexBlob>>();
            }
            // A non-200 reply or a null body leaves rawBlobs null; an empty list takes its place,
            // so the loops below run zero times and an empty result comes back.
            if (rawBlobs == null)
            {
                //if first blob load
                rawBlobs = new List<BelbedexBlob>();
                rawBlobs = rawBlobs.OrderBy(o => o.creation_date).ToList();
            }

            
            foreach(string filter in appExtensionFilter)
            {
                foreach (BelbedexBlob b in rawBlobs)
                {
                    if (b.key.Contains(filter))
                    {
                        filteredBlobs.Add(b);
                    }
                }
            }

            return filteredBlobs;
        }

        /// <summary>
        /// Sends the data as one multipart part whose field name and file name are both the key,
        /// posted to the key's own path. Disposing the multipart content after the await also
        /// disposes strC.
        /// </summary>
        public static async Task<HttpStatusCode> sendBlobAsync(string blobKey, string blobData)
        {

            HttpResponseMessage response = null;
            StringContent strC = new StringContent(blobData);
            using (var formData = new MultipartFormDataContent())
            {
                formData.Add(strC, blobKey, blobKey);

                response = await BelbedexHttpClient.Client.PostAsync("multiapi/private/userdata/" + blobKey,
                    formData);
            }
            return response!= null ? response.StatusCode : HttpStatusCode.BadRequest;
        }

        /// <summary>
        /// Same upload for a stream. Disposing the multipart content disposes the StreamContent and
        /// with it blobStream, so the caller's stream is closed when this returns.
        /// </summary>
        public static async Task<HttpStatusCode> sendBlobAsync(string blobkey, Stream blobStream)
        {

            HttpResponseMessage response = null;
            using (var formData = new MultipartFormDataContent())
            {
                formData.Add(new StreamContent(blobStream), blobkey, blobkey);

                response = await BelbedexHttpClient.Client.PostAsync("multiapi/private/userdata/" + blobkey,
                    formData);
            }
            return response != null ? response.StatusCode : HttpStatusCode.BadRequest;
        }

        /// <summary>
        /// Throws HttpRequestException on an error status, unlike getBlobAsJsonArrayAsync, which
        /// returns null. The body is deserialized straight from the stream, and an empty body
        /// yields null.
        /// </summary>
        public static async Task<JObject> getBlobAsJsonObjectAsync(string blobKey)
        {
            using (HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/userdata/" + blobKey))
            {
                response.EnsureSuccessStatusCode(); // if fail, raise exception

                using (StreamReader sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
                using (JsonTextReader textReader = new JsonTextReader(sr))
                {
                    return JsonSerializer.CreateDefault().Deserialize<JObject>(textReader);
                }
            }
        }

        /// <summary>
        /// An error status gives null. A body holding a JSON object instead of an array makes the
        /// deserializer throw.
        /// </summary>
        public static async Task<JArray> getBlobAsJsonArrayAsync(string blobKey)
        {
            using (HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/userdata/" + blobKey))
            {
                if(!response.IsSuccessStatusCode)
                {
                    return null;
                }

                using (StreamReader sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
                using (JsonTextReader textReader = new JsonTextReader(sr))
                {
                    return JsonSerializer.CreateDefault().Deserialize<JArray>(textReader);
                }
            }
        }


        /// <summary>
        /// The catch turns the HttpRequestException from EnsureSuccessStatusCode, or from a failed
        /// send, into null. Other exceptions, such as the TaskCanceledException of a timeout,
        /// propagate.
        /// </summary>
        public static async Task<string> getBlobAsStringAsync(string blobKey)
        {
            try
            {
                using (HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/userdata/" + blobKey))
                {
                    response.EnsureSuccessStatusCode(); // if fail, raise exception
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// Blocks the calling thread on both async calls. The response is not disposed here, so the
        /// returned stream stays readable and the caller owns it.
        /// </summary>
        public static Stream getBlobAsStream(string blobKey)
        {
            try
            {
                HttpResponseMessage response = BelbedexHttpClient.Client.GetAsync("multiapi/private/userdata/" + blobKey).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode(); // if fail, raise exception

                return response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw status; an error reply does not throw.
        /// </summary>
        public static async Task<HttpStatusCode> deleteBlobAsync(string blobkey)
        {
            HttpResponseMessage response = await BelbedexHttpClient.Client.DeleteAsync("multiapi/private/userdata/" + blobkey);
            return response.StatusCode;
        }
    }
}
