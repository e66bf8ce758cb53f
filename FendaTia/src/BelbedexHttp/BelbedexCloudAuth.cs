/*
 * Wraps the account calls to the cloud service. Each static method builds one request and sends it
 * through the shared BelbedexHttpClient.Client. Requests to index.php and the webapi paths use
 * form-encoded fields, and the multiapi paths that send a body use JSON. Results come back as an
 * HTTP status code, a parsed response object or a bool. All paths are relative, so they resolve
 * against the shared client's base address. The only state held here is the static user type
 * behind SetUserType and GetUserType.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;

using FendaTia.JSONElements;
using USharpShared;

namespace FendaTia.BelbedexHttp
{
    public class BelbedexCloudAuth
    {

        /// <summary>
        /// Failure codes that line up with the exit_code values CheckReasonOfLoginFailure passes
        /// back from the server; that method returns the number as it is, so a value outside this
        /// set can also reach callers.
        /// </summary>
        public const int LOGIN_FAILURE_REASON_UNKNOWN = -1;
        public const int LOGIN_FAILURE_REASON_NONE = 0;
        public const int LOGIN_FAILURE_REASON_ACCOUNT_NOT_YET_ACTIVATED = 1;
        public const int LOGIN_FAILURE_REASON_ACCOUNT_PENDING_DELETION = 2;
        public const int LOGIN_FAILURE_REASON_WRONG_CREDENTIALS = 3;
        public const int LOGIN_FAILURE_REASON_NOT_INSTALLER = 98;
        public const int LOGIN_FAILURE_REASON_UNAUTHORIZED = 99;
        public const int LOGIN_FAILURE_REASON_SERVER_UNREACHABLE = 666;

        // The names FormLogin uses for the same codes (its switch also receives the server's exit_code).
        public const int LOGIN_OK = LOGIN_FAILURE_REASON_NONE;
        public const int LOGIN_ERROR_NOT_ACTIVE = LOGIN_FAILURE_REASON_ACCOUNT_NOT_YET_ACTIVATED;
        public const int LOGIN_ERROR_USER_FOR_DELETION = LOGIN_FAILURE_REASON_ACCOUNT_PENDING_DELETION;
        public const int LOGIN_ERROR_INVALID_USERNAME_PASSWORD = LOGIN_FAILURE_REASON_WRONG_CREDENTIALS;
        public const int UWR_ACCESS_DENIED_TO_INSTALLER_OFFICE_USERS = LOGIN_FAILURE_REASON_NOT_INSTALLER;
        public const int LOGIN_ERROR_GENERAL_HTTP_ERROR = LOGIN_FAILURE_REASON_UNAUTHORIZED;
        public const int LOGIN_ERROR_CONNECTING_TO_SERVER = LOGIN_FAILURE_REASON_SERVER_UNREACHABLE;

        /// <summary>
        /// The two user types SetUserType accepts; any other value is stored as USER_TYPE_NORMAL.
        /// </summary>
        public const int USER_TYPE_NORMAL = 0;
        public const int USER_TYPE_INSTALLER = 1;

        /// <summary>
        /// Process-wide value shared by every caller through the static accessors; it reads 0
        /// (USER_TYPE_NORMAL) until SetUserType is first called.
        /// </summary>
        private static int mUserType;

        public static void SetUserType(int userType)
        {
            // Range check against the two defined types: SetUserType(5) and SetUserType(-1) both
            // store 0, while SetUserType(1) stores 1.
            if (userType < USER_TYPE_NORMAL || userType > USER_TYPE_INSTALLER) mUserType = USER_TYPE_NORMAL;
            else mUserType = userType;
        }

        public static int GetUserType()
        {
            return mUserType;
        }

        /// <summary>
        /// Posts the credentials as form fields and hands back only the status code. The body is
        /// not read, and SendAsync does not throw for error statuses, so callers must branch on the
        /// returned code.
        /// </summary>
        public static async Task<System.Net.HttpStatusCode> UserLogin(string username, string password)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, "index.php");
            message.Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("httpd_username", username),
                new KeyValuePair<string, string>("httpd_password", password)
            });

            HttpResponseMessage response = await BelbedexHttpClient.Client.SendAsync(message);

            return response.StatusCode;
        }

        /// <summary>
        /// Makes no server call; it clears the shared client and reports OK every time, so the
        /// result says nothing about the server side.
        /// </summary>
        public static async Task<HttpStatusCode> UserLogout()
        {
            BelbedexHttpClient.Clear();

            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Serializes the whole administrator with default Newtonsoft settings and PUTs it to the
        /// public register path. The reply is handed to JSONHttpResponse.readResponse whatever its
        /// status.
        /// </summary>
        public static async Task<JSONHttpResponse> RegisterAdmin(JSONAdministrator administrator)
        {
            string jsonAdmin = Newtonsoft.Json.JsonConvert.SerializeObject(administrator);

            //init http content body
            var stringContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(administrator), Encoding.UTF8, "application/json");
            // Replaces the header StringContent already set, which carried a charset=utf-8
            // parameter, with a bare application/json type; the body bytes stay UTF-8.
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PutAsync("multiapi/public/register/", stringContent);

            return await JSONHttpResponse.readResponse(response);
        }

        /// <summary>
        /// Returns null unless the reply is 200. On 200 the body is deserialized and a missing
        /// prof_category is set to "private", so callers get either null or a profile with a
        /// category.
        /// </summary>
        public static async Task<JSONAdministrator> GetUserProfile()
        {
            JSONAdministrator admin = null;

            HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/getuserprofile/");
            if (HttpStatusCode.OK == response.StatusCode)
            {
                var ss = await response.Content.ReadAsStringAsync();
                admin = await response.Content.ReadAsAsync<JSONAdministrator>();
                if (admin.prof_category == null) admin.prof_category = "private";
            }

            return admin;
        }

        /// <summary>
        /// Looks the user up by userid and gives callers only the status code; the JSON body is not
        /// returned.
        /// </summary>
        public static async Task<HttpStatusCode> IsInstaller(JSONAdministrator user)
        {
            string userid = user.userid;

            HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/installerById/" + userid);
            if (HttpStatusCode.OK == response.StatusCode)
            {
                JSONHttpResponse jresp = await JSONHttpResponse.readResponse(response);
            }

            return response.StatusCode;
        }

        /// <summary>
        /// Changes the passed object by defaulting a null prof_category to "private", the same
        /// default GetUserProfile applies. It then serializes with AdministratorGetProfileResolver
        /// rather than the default settings RegisterAdmin uses, so the fields sent follow that
        /// resolver.
        /// </summary>
        public static async Task<JSONHttpResponse> UpdateUserProfile(JSONAdministrator user)
        {
            if (user.prof_category == null) user.prof_category = "private";
            //init http content body
            var stringContent = new StringContent(JSONAdministrator.AdministratorGetProfileResolver.serializeObject(user), Encoding.UTF8, "application/json");
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("multiapi/private/updateuserprofile/", stringContent);

            return await JSONHttpResponse.readResponse(response);
        }

        /// <summary>
        /// Sends {"oldpwd": ..., "newpwd": ...} as JSON. The caller gets only the status code; a
        /// 200 body is read as a string dictionary but not passed on.
        /// </summary>
        public static async Task<HttpStatusCode> ChangeUserPassword(string oldPwd, string newPwd)
        {
            HttpStatusCode c = HttpStatusCode.OK;
            
            HttpResponseMessage response;

            var jsonChange = new JObject();

            jsonChange["oldpwd"] = oldPwd;
            jsonChange["newpwd"] = newPwd;
            //init http content body
            var stringContent = new StringContent(jsonChange.ToString(), Encoding.UTF8, "application/json");
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            response = await BelbedexHttpClient.Client.PostAsync("multiapi/private/user/password", stringContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, string> parsedBody = null;
                parsedBody = await response.Content.ReadAsAsync<Dictionary<string, string>>();

            }

            return c = response.StatusCode;
        }
        

        /// <summary>
        /// Posts {"email": email} to the public recovery path; only the status code reaches the
        /// caller.
        /// </summary>
        public static async Task<HttpStatusCode> RecoverPassword(string email)
        {
            var dict = new Dictionary<string, string>()
                {
                    { "email", email }
                };

            string jsonAdmin = JsonConvert.SerializeObject(dict);
            //init http content body
            var stringContent = new StringContent(jsonAdmin, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("multiapi/public/recovery/", stringContent);

            if (HttpStatusCode.OK == response.StatusCode)
            {
                Dictionary<string, string> parsedBody = null;

                parsedBody = await response.Content.ReadAsAsync<Dictionary<string, string>>();
            }

            return response.StatusCode;
        }

        /// <summary>
        /// The installer id travels only in the path and is concatenated without encoding, so it
        /// must already be URL-safe; the body is an empty JSON-typed string.
        /// </summary>
        public static async Task<JSONHttpResponse> ValidateInstallerProfile(string installerId)
        {
            var stringContent = new StringContent("", Encoding.UTF8, "application/json");
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync("multiapi/private/installer/validation_request/" + installerId, stringContent);

            return await JSONHttpResponse.readResponse(response);
        }

        /// <summary>
        /// Offline completeness check. The category must be "installer" and the email must pass
        /// SharedGlobal.isValideMail. Ten contact and business fields must be non-null, and empty
        /// strings count as present. At least one of auth_email, auth_pers and auth_sms must be
        /// "1". For example, a complete installer profile with only auth_sms "1" passes, and the
        /// same profile with all three flags "0" fails. A null user throws.
        /// </summary>
        public static bool ValidateInstallerProfileLocally(JSONAdministrator user)
        {
            
            bool ret = true;
            ret &= user.prof_category == "installer" &
                (SharedGlobal.isValideMail(user.email))     && 
                user.name != null                           &&
                user.surname != null                        &&
                user.business_name != null                  &&
                user.fiscalCode != null                     &&
                user.cellphone != null                      &&
                user.phoneNumber != null                    &&
                user.address != null                        &&
                user.city != null                           &&
                user.province != null                       &&
                user.zip_code != null                       &&
                (
                user.auth_email == "1" |
                user.auth_pers == "1" |
                user.auth_sms == "1"
                )
                ;
            return ret;
        }


        /// <summary>
        /// Posts the same credentials under uname/upsw to a separate endpoint and parses the body
        /// whatever the status. A body that is not a JSON object makes JObject.Parse throw, and a
        /// missing exit_code makes the int cast throw. Such failures therefore surface as
        /// exceptions rather than as LOGIN_FAILURE_REASON_UNKNOWN.
        /// </summary>
        public static async Task<int> CheckReasonOfLoginFailure(string username, string password)
        {
            int reason = BelbedexCloudAuth.LOGIN_FAILURE_REASON_UNKNOWN;
            HttpRequestMessage posting = new HttpRequestMessage(HttpMethod.Post, "webapi/public/index.php/check_gdpr_27287");
            posting.Content = new FormUrlEncodedContent(new[]
             {
                new KeyValuePair<string, string>("uname", username),
                new KeyValuePair<string, string>("upsw", password)
            });

            HttpResponseMessage resp = await BelbedexHttpClient.Client.SendAsync(posting);
            string strJson = await resp.Content.ReadAsStringAsync();

            JObject jReason = JObject.Parse(strJson);


            if (jReason != null)
            {
                reason = (int)jReason["exit_code"];

            }

            

            return reason;
        }


        /// <summary>
        /// Form-posts the address under the field mail. Only a 200 reply gives true; any other
        /// status, other 2xx codes included, gives false.
        /// </summary>
        public static async Task<bool> ResendActivationLink(string email)
        {
            bool isOk = false;
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "webapi/public/index.php/check_gdpr_27286");
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("mail", email));
            req.Content = new FormUrlEncodedContent(list);
            HttpResponseMessage response = await BelbedexHttpClient.Client.SendAsync(req);

            if (HttpStatusCode.OK == response.StatusCode)
            {
                isOk = true;
            }

            return isOk;
        }
        /// <summary>
        /// Deletion is requested with a plain GET; only a 200 reply counts as success.
        /// </summary>
        public static async Task<bool> DeleteUserAccount()
        {
            bool isOk = false;


            HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync("multiapi/private/deleteuser");

            if (HttpStatusCode.OK == response.StatusCode)
            {
                isOk = true;
            }

            return isOk;
        }

        /// <summary>
        /// Posts a fixed uid form field and parses the reply as a JSON array without checking the
        /// status. A non-array body makes JArray.Parse throw, and an empty array returns null.
        /// </summary>
        public static async Task<JSONMqttAuth> GetMqttAuthInfo()
        {
            JSONMqttAuth jAuth = null;
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "webapi/private/index.php/client_getIoTc_servers/");
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("uid", "CALLMEAPI"));
            req.Content = new FormUrlEncodedContent(list);
            HttpResponseMessage response = await BelbedexHttpClient.Client.SendAsync(req);

            string resp = await response.Content.ReadAsStringAsync();

            JArray  user_arrays= JArray.Parse(resp);
            if(user_arrays.Count> 0)
            {
                // Only the first element is used. It is turned back into text and reparsed, so an
                // element that is not an object makes JObject.Parse throw.
                jAuth =  JSONMqttAuth.fromJObject(JObject.Parse(user_arrays.First.ToString()));
            }
            return jAuth;
        }
    }

}
