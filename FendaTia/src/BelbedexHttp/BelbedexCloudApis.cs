/*
 * Wraps the site endpoints of the cloud API as static calls on the shared
 * BelbedexHttpClient.Client, each awaiting one request and passing the raw reply to
 * JSONServerResponse.readResponse. The two list readers append decoded sites into a
 * caller-supplied list. Any non-OK reply from them is swapped for a fresh NotAcceptable response.
 * Add writes the server's reply back into the site it was given, while modify and delete address
 * the site by site_id in the URL path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FendaTia.JSONElements;
using Newtonsoft.Json;

namespace FendaTia.BelbedexHttp
{
    public class BelbedexCloudApis
    {
        //GET SITE INFORMATION
        public static async Task<JSONServerResponse> GetSites(List<JSONSite> sites)
        {
            JSONServerResponse jsonServerResponse = null;
            jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_my_sites"));
            // Only a 200 reply is decoded; on any other code, or when the reply has no data, the
            // caller's list is left as it was.
            if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode())
            {
                if (jsonServerResponse.hasData())
                {
                    var aa = jsonServerResponse.getDataAsString();
                    var Sites = jsonServerResponse.getDataAs<List<JSONSite>>();
                    // AddRange appends, so sites already in the passed list stay alongside the
                    // fetched ones.
                    sites.AddRange(Sites);
                }
            }
            else
            {
                // The server's own status and body are dropped here; the caller only sees
                // NotAcceptable.
                jsonServerResponse = new JSONServerResponse(System.Net.HttpStatusCode.NotAcceptable);
            }
            return jsonServerResponse;
        }

        //GET SITE INFORMATION
        public static async Task<JSONServerResponse> GetSitesInstaller(List<JSONSite> sites)
        {
            JSONServerResponse jsonServerResponse = null;
            jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_my_sites_installer"));
            if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode())
            {
                if (jsonServerResponse.hasData())
                {
                    String DataAsString = jsonServerResponse.getDataAsString();
                    var Sites = jsonServerResponse.getDataAs<List<JSONSite>>();
                    sites.AddRange(Sites);
                }
            }
            else
            {
                jsonServerResponse = new JSONServerResponse(System.Net.HttpStatusCode.NotAcceptable);
            }
            return jsonServerResponse;
        }


        //SITE AREA
        //START Add Site
        public static async Task<JSONServerResponse> AddSite(JSONSite newSite)
        {
            JSONServerResponse jsonServerResponse = null;

            // The body comes from JSONSite.SiteAdderResolver rather than plain JsonConvert, so the
            // JSON sent is whatever that serializer emits for the site.
            var postContent = new StringContent(JSONSite.SiteAdderResolver.serializeObject(newSite), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PutAsync("callmeapi/private/create_new_site/", postContent));
            
            // This branch checks only for data, not the status code. The first element of the
            // returned array is merged into newSite, so fields present there overwrite the
            // caller's values in place. An empty array makes items[0] throw.
            if (jsonServerResponse.hasData())
            {
                //returned data site id
                var items = jsonServerResponse.getDataAs<Newtonsoft.Json.Linq.JArray>();
                items[0].ToString();



                JsonConvert.PopulateObject(items[0].ToString(), newSite);
            }
            return jsonServerResponse;
        }
        //#### HTTPS PUT ####
        //START Add Site END

        //#### HTTPS POST ####
        //Modify Site START
        public static async Task<JSONServerResponse> ModiFySite(JSONSite site)
        {

            var postContent = new StringContent(JSONSite.SiteAdderResolver.serializeObject(site), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // The site_id goes in the path with a trailing slash and the serialized site is the
            // POST body; the reply is returned without inspection.
            return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("callmeapi/private/set_site_info/" + site.site_id + "/", postContent));
        }
        //#### HTTPS POST ####
        //Modify Site END

        //#### HTTPS Delete ####
        //START Delete Site
        public static async Task<JSONServerResponse> DeleteSite(JSONSite site)
        {
            // ConfigureAwait(false) lets the rest of this method resume off the caller's
            // synchronization context.
            return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.DeleteAsync("callmeapi/private/remove_site/" + site.site_id).ConfigureAwait(false));
        }
        //#### HTTPS Delete ####
        //END Delete Site
    }
}
