using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// This class is a serialization/deserialization DTO which represents
    /// an IPV Channel TWIN Set. This is been used to allow HTTP Restful APIs.
    /// </summary>
    public class JSONChannel : JSONElement
    {
        /// <summary>
        /// Cap checked by addUser. It is a mutable static, so changing it changes the limit for
        /// every channel at once.
        /// </summary>
        public static int MAX_NUM_USERS = 10;


        /// <summary>
        /// The 'users' property is a list of user names which that channel can
        /// be accessed from. Note that some user could be not assigned to the
        /// "owned" channel, but can has access to the channel though device access.
        /// </summary>
        public List<JSONUser> users;
        public string channel_id { set; get; }
        public int channel_number { set; get; }
        public string channel_name { set; get; }
        public string channel_description { set; get; }
        public int enabled { set; get; }
        public string is_avatar { set; get; }
        public string channel_hybrid { set; get; }
        public int? channel_type { set; get; }
        public string sharing_token { set; get; }
        public string topology { set; get; }
        public List<JSONLicense> licenses { set; get; }
       
        public override string ToString()
        {
            var ret = "{ channel_id: " + channel_id +
                        ", channel_number: " + channel_number +
                        ", channel_name: " + channel_name +
                        ", channel_description: " + channel_description +
                        ", is_avatar: " + is_avatar +
                        ", channel_hybrid: " + channel_hybrid +
                        ", channel_type: " + channel_type +
                        ", sharing_token: " + sharing_token +
                        ", topology: " + topology;

            if (users != null)
                ret += ", users: " + users.Count;

            if (licenses != null)
                ret += ", licenses: " + licenses.Count;

            return ret;
        }

        /// <summary>
        /// Used when setting channel info: only the name and description are written to the JSON
        /// body.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static JSONContractResolver ChannelInfoSetResolver = new JSONContractResolver
        {
            action = JSONContractResolver.Action.Serialize_Only,
            attributeNames = new string[] { "channel_name", "channel_description" }
        };

        /// <summary>
        /// Used when adding a channel to a device: the number, name and description are the only
        /// fields sent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static JSONContractResolver AddIpvChannelToDeviceResolver = new JSONContractResolver
        {
            action = JSONContractResolver.Action.Serialize_Only,
            attributeNames = new string[] { "channel_number", "channel_name", "channel_description" }
        };

        /// <summary>
        /// The avatar and hybrid flags are kept as strings and default to "0". The users and
        /// licenses lists stay null until they are set.
        /// </summary>
        public JSONChannel(int num, string n, string d = "", string a = "0", string h = "0")
        {
            channel_number = num;
            channel_name = n;
            channel_description = d;
            is_avatar = a;
            channel_hybrid = h;
        }
        /// <summary>
        /// Returned the user at index number.
        /// Can return NULL if the user is out of bound or users are not assigned.
        /// </summary>
        /// <param name="number">Position of the user in the "users" list.</param>
        /// <returns>The JSONUSer entry or null</returns>
        public JSONUser getUserNumber(int number)
        {
            // Creates the list as a side effect, so after this call users is empty rather than
            // null.
            if (users == null)
                users = new List<JSONUser>();

            // Only numbers at or above Count return null. A negative number reaches the indexer,
            // which throws ArgumentOutOfRangeException.
            if (users.Count <= number)
                return null;

            return users[number];
        }

        public int getNumberOfUsersNotToBeDeleted()
        {
            // Counts users whose TobeDeleted is not true. With users null the result is 0.
            return ((users != null && 0 <= users.Count) ? (from u in users where !u.TobeDeleted == true select u).ToList() : new List<JSONUser>()).Count;
        }

        /// <summary>
        /// Try to add the specified user in the list of shareable channel users.
        /// I could fail when tha maximun number of shared users went exceded.
        /// </summary>
        /// <param name="user">The JSONUser entry to be added</param>
        /// <returns>TRUE when added, FALSE otherwise</returns>
        public bool addUser(JSONUser user)
        {
            bool ret = true;

            if (users == null)
                users = new List<JSONUser>();

            // The count includes users marked TobeDeleted, so they still take up slots. Example:
            // with the cap at 10 and 10 entries, the 11th add returns false and the list is left
            // unchanged.
            if (users.Count < MAX_NUM_USERS)
            { users.Add(user); return ret; }

           return !ret;
        }

        /// <summary>
        /// Try to remove the specified user from the list of shareable channel users.
        /// It could fail when the user is not in the list.
        /// </summary>
        /// <param name="user">The JSONUSer entry to be removed</param>
        /// <returns>TRUE when removed, FALSE otherwise</returns>
        public bool delUser(JSONUser user)
        {
            bool ret = false;

            // With no list yet, nothing is removed and the result is false.
            if (users != null)
                ret = users.Remove(user);

            return ret;
        }

        /// <summary>
        /// Clear all the users.
        /// </summary>
        public void clearUsers()
        {
            // Either branch leaves users non-null, so later calls see an empty list.
            if (users != null)
                users.Clear();
            else
                users = new List<JSONUser>();
        }

        /// <summary>
        /// Get the master user that is equal to the first user with the 'Owner' attribute.
        /// This is the master account for the channel.
        /// </summary>
        /// <returns></returns>
        public JSONUser getMasterUser()
        {
            int i = 0;
            bool flag = false;

            if (users != null)
            {
                // Stops at the first user whose Owner is true. The flag records the match, so
                // users[i] is read only when an owner was found.
                while ((i < users.Count) && !(flag = users[i].Owner))
                    i++;
            }

            // A null list, an empty list or a list with no owner all give null.
            if (false == flag)
                return null;

            return users[i];
        }

        public bool hasUsers()
        {
            if (users != null && users.Count > 0)
                return true;

            return false;
        }
    }
}
