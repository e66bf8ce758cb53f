/*
 * Calls the license, bundle, installer and EULA endpoints through the shared
 * BelbedexHttpClient.Client. Each method builds its own body and returns the reply, mostly as a
 * JSONHttpResponse. Assign, unassign and transfer share one wire shape: a JSON array of objects
 * with LIC_UID, DEVICE_UID and CHANNEL_ID. The activation code and serial numbers go into the path
 * or body as given. Only DoTransferLicense and DoBundleCheck decide anything locally; the rest
 * forward the server's answer.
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
    public class BelbedexCloudLicense
    {
        public static async Task<bool> DoBundleCheck(string activationCode)
        {
            var postContent = new StringContent("", Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // The bundle check is an OPTIONS request on the activation path, the same path that
            // DoBundleActivation POSTs to and GetLicensesInBundle GETs.
            var request = new HttpRequestMessage(HttpMethod.Options, "licence/activation/" + activationCode);
            var response = await BelbedexHttpClient.Client.SendAsync(request);
            JSONServerResponse jsonServerResponse = await JSONServerResponse.readResponse(response);

            // Only 202 Accepted counts as valid. Any other code, including 200, yields false.
            return response.StatusCode == HttpStatusCode.Accepted;
        }

        public static async Task<JSONHttpResponse> DoBundleActivation(string activationCode)
        {
            var postContent = new StringContent("", Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("licence/activation/" + activationCode, postContent));
        }

        public static async Task<JSONHttpResponse> GetLicensesInBundle(string activationCode)
        {
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("licence/activation/" + activationCode));
        }

        public static async Task<JSONHttpResponse> DoAssignLicense(List<JSONLicenseInfo> licenseInfos)
        {
            // One object is built per license in list order; an empty list sends "[]".
            JArray JarviesArray = new JArray();
            foreach (JSONLicenseInfo licenseInfo in licenseInfos)
            {
                JObject licenseInfoJObject = new JObject();
                licenseInfoJObject["LIC_UID"] = licenseInfo.LIC_UID;
                licenseInfoJObject["DEVICE_UID"] = licenseInfo.DEVICE_UID; ;
                licenseInfoJObject["CHANNEL_ID"] = licenseInfo.CHANNEL_ID;
                JarviesArray.Add(licenseInfoJObject);

            }
            var postContent = new StringContent(JarviesArray.ToString(), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("licence/assign/", postContent));
        }
        public static async Task<JSONHttpResponse> DoUnAssignLicense(List<JSONLicenseInfo> licenseInfos)
        {
            JArray JarviesArray = new JArray();
            foreach (JSONLicenseInfo licenseInfo in licenseInfos)
            {
                JObject licenseInfoJObject = new JObject();
                licenseInfoJObject["LIC_UID"] = licenseInfo.LIC_UID;
                licenseInfoJObject["DEVICE_UID"] = licenseInfo.DEVICE_UID; ;
                licenseInfoJObject["CHANNEL_ID"] = licenseInfo.CHANNEL_ID;
                JarviesArray.Add(licenseInfoJObject);

            }
            // HttpClient.DeleteAsync takes no content, so the DELETE with a JSON array body is
            // built as an HttpRequestMessage and sent with SendAsync.
            var postContent = new HttpRequestMessage(HttpMethod.Delete, "licence/assign/")
            {
                Content = new StringContent(JarviesArray.ToString(), Encoding.UTF8, "application/json")
            };

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.SendAsync(postContent));
        }


        public static async Task<JSONHttpResponse> DoTransferLicense(List<JSONLicenseInfo> licenseInfos, List<JSONChannel> newChannels)
        {
            // The default is BadRequest, and it is returned without any request when the two lists
            // differ in length.
            JSONHttpResponse reponse = new JSONHttpResponse();
            reponse.StatusCode = HttpStatusCode.BadRequest;
            int requestAmount = 0;
            if (licenseInfos.Count == newChannels.Count)
            {
                JArray JarviesArray = new JArray();
                for (int i = 0; i < licenseInfos.Count; i++)
                {
                    var licInfo = licenseInfos[i];
                    var channel = newChannels[i];
                    // Licenses are paired with channels by index, and a null channel skips its
                    // license. Example: three licenses with channels [c1, null, c3] send two
                    // objects in one POST.
                    if (channel != null)
                    {
                        requestAmount++;

                        JObject licenseInfoJObject = new JObject();
                        licenseInfoJObject["LIC_UID"] = licInfo.LIC_UID;
                        licenseInfoJObject["DEVICE_UID"] = licInfo.DEVICE_UID; ;
                        // DEVICE_UID comes from the existing license info, while CHANNEL_ID comes
                        // from the new channel.
                        licenseInfoJObject["CHANNEL_ID"] = channel.channel_id;
                        JarviesArray.Add(licenseInfoJObject);
                    }

                }
                if (requestAmount > 0)
                {

                    var postContent = new StringContent(JarviesArray.ToString(), Encoding.UTF8, "application/json");
                    postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    reponse = await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("licence/transfer/", postContent));
                }
                else
                {
                    // When every channel is null nothing is sent, and the method reports OK as if
                    // the transfer succeeded with nothing to do.
                    reponse.StatusCode = HttpStatusCode.OK;
                }
            }
            return reponse;
        }

        public static async Task<JSONHttpResponse> GetTechnicalContacts()
        {
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("multiapi/private/installer/getCT_list"));
        }
        public static async Task<JSONHttpResponse> RequestVerifiedStatus(string ctId)
        {

            var postContent = new StringContent("", Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/installer/validation_request/" + ctId, postContent));
        }
        public static async Task<JSONHttpResponse> PreActivateScratchCard(string serialno)
        {

            var postContent = new StringContent("", Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/installer/preactivate/" + serialno, postContent));
        }
        public static async Task<JSONHttpResponse> GetPreActivationHistory()
        {
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("multiapi/private/installer/preactivate-history"));
        }
        public static async Task<JSONHttpResponse> GetAvailableBundles()
        {
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("licence/get_available_bundles"));
        }
        public static async Task<JSONHttpResponse> GetEULAList(string serialNumber)
        {
            // This endpoint takes a URL-encoded form with the single field product_sn, unlike the
            // JSON bodies used by the other EULA calls.
            List <KeyValuePair<string, string>> postContent = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("product_sn", serialNumber)
            };
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("webapi/public/getEULAlist_PRODUCT_SN", new FormUrlEncodedContent(postContent)));
        }

        public static async Task<JSONHttpResponse> UpdateEULA(string serialNumber, List<JSONEULAApprovalStatus> stmList)
        {
            // The body has the form {"product_sn": serial, "stm_list": [...]}, with each approval
            // status turned into an object by its own toJObject.
            JObject JarviesArray = new JObject();
            JarviesArray["product_sn"] = serialNumber;
            JArray stmJsonArray = new JArray();
            foreach (JSONEULAApprovalStatus licenseInfo in stmList)
            {
                stmJsonArray.Add(licenseInfo.toJObject());
            }
            JarviesArray["stm_list"] = stmJsonArray;

            var postContent = new StringContent(JarviesArray.ToString(), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/updateEULA_ProductSN/", postContent));
        }

        public static async Task<JSONHttpResponse> CheckEULAStatus(string serialNumber)
        {
            // The serial number goes in a JSON body rather than in the path, as a single
            // product_sn field.
            JObject serialNumberJson = new JObject();
            serialNumberJson["product_sn"] = serialNumber;
            var postContent = new StringContent(serialNumberJson.ToString(), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("multiapi/private/user/getEULA_ProductSN", postContent));
        }
    }
}
