/*
 * Sends channel commands to the callmeapi paths, each selected by channel_id in the URL, and hands
 * every reply to JSONServerResponse.readResponse. SetChannelInfo serializes the channel with
 * ChannelInfoSetResolver after turning a null description into an empty string, which changes the
 * caller's object. Suspend and restore post no body.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FendaTia.JSONElements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using USharpShared;
using System.Net;

namespace FendaTia.BelbedexHttp
{
    public class BelbedexCloudChannel
    {


        /// <summary>
        /// Send the channel information to the server
        /// </summary>
        /// <param name="channel"></param>
        /// <returns>server response</returns>
        public static async Task<JSONServerResponse> SetChannelInfo(JSONChannel channel)
        {

            if (channel.channel_description == null)channel.channel_description = "";

            //init http content body
            var stringContent = new StringContent(JSONChannel.ChannelInfoSetResolver.serializeObject(channel), Encoding.UTF8, "application/json");
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("callmeapi/private/set_channel_info/" + channel.channel_id + "/", stringContent);

            return await JSONServerResponse.readResponse(response);
        }

        public static async Task<JSONServerResponse> suspendChannel(JSONChannel channel)
        {
            // A null content posts an empty body, so only the channel id in the path says which
            // channel is affected.
            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("callmeapi/private/suspend_channel/" + channel.channel_id + "/", null);

            return await JSONServerResponse.readResponse(response);
        }

        public static async Task<JSONServerResponse> restoreChannel(JSONChannel channel)
        {
            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("callmeapi/private/restore_channel/" + channel.channel_id + "/", null);

            return await JSONServerResponse.readResponse(response);
        }

        /// <summary>
        /// Retrieve sharing token for the specified channel
        /// </summary>
        public static async Task<JSONServerResponse> GetSharingToken(JSONChannel channel)
        {
            JSONServerResponse response = null;
            response = await JSONServerResponse.readResponse((await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_sharing_token/" + channel.channel_id)));
            // Only a 200 reply that has data changes the channel. PopulateObject copies every
            // matching property of the data JSON onto it, so fields other than the token can
            // change too. Otherwise the channel is left as it was, and the caller reads the
            // returned response.
            if (HttpStatusCode.OK == response.getResponseCode() && response.hasData())
            {
                JsonConvert.PopulateObject(response.getDataAsString(), channel);
            }
            return response;
        }

    }
}
