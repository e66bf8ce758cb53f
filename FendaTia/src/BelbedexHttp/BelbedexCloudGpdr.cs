/*
 * Fetches the GDPR statements and the user's acceptance of them, then merges the two. Both reads
 * send the client origin from BelbedexHttpClient: one as a multipart form field, the other as a
 * JSON body. getuserGpdrStatus calls both in order and annotates each statement with the user's
 * state, returning the status response with its payload replaced. UpdateGpdrStatus posts the
 * caller's update object as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FendaTia.JSONElements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace FendaTia.BelbedexHttp
{
    /// <summary>
    /// Holds a status code with a list of string-keyed statement records.
    /// </summary>
    public class BelbedexGpdrStm
    {
        public HttpStatusCode statusCode { get; set; }
        public List<Dictionary<string, string>> StmList { get; set; }
    }
    public class BelbedexCloudGpdr
    {
        public static async Task<JSONHttpResponse> GetGpdrStm()
        {
            var postContent = new MultipartFormDataContent();

            postContent.Add(new StringContent(BelbedexHttpClient.getBelbedexHttpClientOrigin()), "origin");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("webapi/public/get_gdpr_stm/", postContent));
        }
        public static async Task<JSONHttpResponse> GetGpdrStatus()
        {
            var postData = new JSONGPDROrigin
            {
                origin = BelbedexHttpClient.getBelbedexHttpClientOrigin()
            };

            var postContent = new StringContent(JsonConvert.SerializeObject(postData), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/user/getGDPR_status", postContent));
        }

        public static async Task<JSONHttpResponse> getuserGpdrStatus()
        {
            // Stays null when the statement fetch is not 200, so the method can return null
            // without ever calling the status endpoint.
            JSONHttpResponse response = null;

            JSONHttpResponse stms = await GetGpdrStm();

            if (HttpStatusCode.OK == stms.StatusCode)
            {
                response = await GetGpdrStatus();
            }
            // If the status call itself fails, its response is returned unmerged.
            if (response != null && HttpStatusCode.OK == response.StatusCode)
            {
                List<Dictionary<string, string>> allSTMs = stms.getDataAsObject<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> signedStms = response.getDataAsObject<List<Dictionary<string, string>>>();
                if (allSTMs == null)
                {
                    allSTMs = new List<Dictionary<string, string>>();
                }
                if (signedStms == null)
                {
                    signedStms = new List<Dictionary<string, string>>();
                }
                foreach (var gpdr in allSTMs)
                {
                    // Matching is by STM_ID. Every signed record must have an STM_ID key, or the
                    // indexer throws, and the search rescans the whole signed list for each
                    // statement.
                    var matchedDic = signedStms.Where(signed => signed["STM_ID"] == gpdr["STM_ID"]).ToArray();
                    if (matchedDic != null && matchedDic.Length > 0)
                    {
                        // Dictionary.Add throws if the statement already has a DATE or is_applyed
                        // key. Example: statement 7 with a signed record {STM_ID 7, DATE d,
                        // is_applyed 1} gains DATE d and is_applyed 1.
                        gpdr.Add("DATE", matchedDic[0]["DATE"]);
                        gpdr.Add("is_applyed", matchedDic[0]["is_applyed"]);
                    }
                    else
                    {
                        // Unsigned statements get is_applyed "0" and no DATE entry.
                        gpdr.Add("is_applyed", "0");

                    }
                }
                // The merged statement list replaces the status payload, so callers read all
                // statements with their flags from one response.
                response.Response = JToken.FromObject(allSTMs);

            }

            return response;
        }

        public static async Task<JSONHttpResponse> UpdateGpdrStatus(JSONGPDR_Update updatedStms)
        {
            var postData = updatedStms;

            var postContent = new StringContent(JsonConvert.SerializeObject(postData), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/updateuserGDPR/", postContent));
        }
    }
}
