/*
 * Wraps the cloud's channel-sharing calls. Each method builds a relative path from the channel id
 * and a user id (or a device uid), sends it through the shared BelbedexHttpClient.Client, and
 * passes the reply to JSONServerResponse.readResponse. Because the paths are relative, they
 * resolve against whichever regional base address BelbedexHttpClient holds at call time.
 * GetSharingUsers also rebuilds the channel's user list from the reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using FendaTia.JSONElements;


namespace FendaTia.BelbedexHttp
{
  public class BelbedexCloudUser
  {

    public static async Task<JSONServerResponse> RemoveSharing(JSONChannel channel, JSONUser user)
    {
      return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.DeleteAsync("callmeapi/private/remove_sharing/" + channel.channel_id + "/" + user.userId));
    }


    public static async Task<JSONServerResponse> SuspendSharing(JSONChannel channel, JSONUser user)
    {
      // The POST has no body, so the whole request is carried by the path.
      return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("callmeapi/private/suspend_sharing/" + channel.channel_id + "/" + user.userId, null));
    }


    public static async Task<JSONServerResponse> RestoreSharing(JSONChannel channel, JSONUser user)
    {
      return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("callmeapi/private/restore_sharing/" + channel.channel_id + "/" + user.userId, null));
    }


    public static async Task<JSONServerResponse> SetMasterUser(JSONChannel channel, JSONUser user)
    {
      return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PutAsync("callmeapi/private/set_master_user/" + channel.channel_id + "/" + user.userId, null));
    }


    public static async Task<JSONServerResponse> RemoveMasterUser(JSONChannel channel, JSONUser user)
    {
      return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.DeleteAsync("callmeapi/private/remove_master_user/" + channel.channel_id + "/" + user.userId));
    }


    public static async Task<JSONServerResponse> GetSharingUsers(JSONDevice device, JSONChannel channel)
    {
      JSONServerResponse? response = null;
      String API = "callmeapi/private/get_sharing_users/" + device.device_uid + "/" + channel.channel_id;
      response = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync(API));
      // The channel's users are cleared only on a successful reply with data, so a failed call
      // leaves the previous list in place.
      if(response.isSuccess() && response.hasData())
      {
        channel.clearUsers();
        List<JSONUser>? users = response.getDataAs<List<JSONUser>>();
        // If the data cannot be read as a user list, the channel is still left empty, because it
        // was cleared just above.
        if (users != null)
        {
          foreach(var user in users)
          {
            // Each user's status is reset before the user joins the channel.
            user.resetUserStatus();
            channel.addUser(user);
          }
          channel.users.Sort(JSONUser.UserSorter);
        }
      }

      return response;

    }


  }
}
