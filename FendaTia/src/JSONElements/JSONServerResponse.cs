/*
 * Wraps a server reply as a JObject and reads its "result_code", "http_code" and "data" members.
 * readResponse parses an HTTP body into Response. If parsing fails, it records only the HTTP
 * status as "http_code". Callers then test isSuccess or GetResultCode, and read the payload
 * through getDataAs or getDataAsString. setResultCode and setHttpStatusCode let code build a
 * response locally in the same shape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace FendaTia.JSONElements
{
    public   class JSONServerResponse
    {
        JObject responseObj = null;
        public JObject Response {
            get {
                return responseObj;
            }
            set {
                responseObj = value;
            } 
        }
        public Exception HttpException = null;
        /// <summary>
        /// Matching of the text to a code is case-sensitive, because the dictionary uses the
        /// default string comparer.
        /// </summary>
        public static Dictionary<string, EResultCodes> ResultCodes = new Dictionary<string, EResultCodes>() {
            {"Success",EResultCodes.Success },
            {"UnknownDevice",EResultCodes.UnknownDevice },
            {"UnknownDeviceStatus",EResultCodes.UnknownDeviceStatus },
            {"AccountsAlreadyCreated",EResultCodes.AccountsAlreadyCreated },
            {"PermissionDenied",EResultCodes.PermissionDenied },
            {"DuplicatedSiteName",EResultCodes.DuplicatedSiteName },
            {"BadSize",EResultCodes.BadSize                },
            {"BadCharset",EResultCodes.BadCharset             },
            {"UnknownSiteId",EResultCodes.UnknownSiteId            },
            {"UnknownDeviceId",EResultCodes.UnknownDeviceId          },
            {"UnknownDeviceUid",EResultCodes.UnknownDeviceUid         },
            {"UnknownChannelId",EResultCodes.UnknownChannelId         },
            {"UnknownChannelNumber",EResultCodes.UnknownChannelNumber     },
            {"DeviceNotWorking",EResultCodes.DeviceNotWorking          },
            {"DeviceNotEnabled",EResultCodes.DeviceNotEnabled          },
            {"DeviceNotReplaceable",EResultCodes.DeviceNotReplaceable      },
            {"DuplicatedDeviceName",EResultCodes.DuplicatedDeviceName      },
            {"ReachedMaximumSharings",EResultCodes.ReachedMaximumSharings    },
            {"UnknownUserId",EResultCodes.UnknownUserId              },
            {"UserNotInChannel",EResultCodes.UserNotInChannel           },
            {"UserNotMaster",EResultCodes.UserNotMaster              },
            {"UserNotValid", EResultCodes.UserNotValid},
            {"TokenNotValid",EResultCodes.TokenNotValid},
            {"UnknownSipAccountError",EResultCodes.UnknownSipAccountError},
            {"WarningSameEmailOnUC",EResultCodes.WarningSameEmailOnUC },
            {"Fail",EResultCodes.Fail},
            {"DeviceAlreadyAssigned",EResultCodes.DeviceAlreadyAssigned},
            {"InvalidResultCode",EResultCodes.InvalidResultCode}
        };

        public JSONServerResponse()
        {
            Response = null;
        }
        /// <summary>
        /// Builds a response holding only {"http_code": statusCode}, with no result code.
        /// GetResultCode therefore yields InvalidResultCode.
        /// </summary>
        public JSONServerResponse(HttpStatusCode statusCode)
        {
            setHttpStatusCode(statusCode);
        }

        public static async Task<JSONServerResponse> readResponse(HttpResponseMessage httpResponse)
        {
            JSONServerResponse serverResp = new JSONServerResponse();
            // With no content, Response stays null. getResponseCode then gives Forbidden, and
            // GetResultCode gives InvalidResultCode.
            if (httpResponse.Content != null) {
                try {
                    JsonTextReader reader = new JsonTextReader(new StreamReader(await httpResponse.Content.ReadAsStreamAsync()));
                    // A successfully parsed body is kept as is. The HTTP status is not added to
                    // it, so "http_code" exists only if the server sent it.
                    serverResp.Response = JsonSerializer.CreateDefault().Deserialize<JObject>(reader);
                } catch {
                    if (serverResp == null) {
                        serverResp = new JSONServerResponse();
                    }
                    // Deserialize threw before assigning, so Response is still null. This call
                    // creates a new object with only "http_code". For example, an HTML error page
                    // with status 500 gives {"http_code": 500}.
                    serverResp.setHttpStatusCode(httpResponse.StatusCode);
                }

            }

            return serverResp;
        }

        public bool isSuccess()
        {
            return GetResultCode() == EResultCodes.Success;
        }

        /// <summary>
        /// Returns Forbidden when there is no Response at all. Otherwise it converts the stored
        /// "http_code" token back to the enum.
        /// </summary>
        public HttpStatusCode getResponseCode()
        {
            HttpStatusCode resp = HttpStatusCode.Forbidden;
            if (Response != null) {
                resp = (HttpStatusCode)Response["http_code"].ToObject<HttpStatusCode>();
            }
            return resp;
        }

        /// <summary>
        /// Creates Response if needed, then adds "http_code" or overwrites it in place. Other
        /// members already in Response are kept.
        /// </summary>
        public void setHttpStatusCode(HttpStatusCode httpStatusCode)
        {
            if (Response == null) {
                Response = new JObject();
            }
            JProperty pr = Response.Property("http_code");
            if (pr == null) {
                Response.Add(new JProperty("http_code", httpStatusCode));
            }
            else {
                pr.Value = JToken.FromObject(httpStatusCode);
            }
        }

        public EResultCodes GetResultCode()
        {
            EResultCodes value = EResultCodes.InvalidResultCode;

            // For a string token, ToString gives the bare text. For example,
            // {"result_code":"UserNotMaster"} maps to UserNotMaster, while {"result_code":"Other"}
            // falls through to InvalidResultCode.
            if (Response != null && Response.TryGetValue("result_code", out JToken respCode) && ResultCodes.ContainsKey(respCode.ToString())) {
                value = ResultCodes[respCode.ToString()];
            }

            return value;
        }
        /// <summary>
        /// Unlike GetResultCode, this returns the raw text even when it is not in ResultCodes. The
        /// text "InvalidResultCode" is returned only when the member is absent or there is no
        /// Response.
        /// </summary>
        public string GetResultCodeAsString()
        {
            string value = "InvalidResultCode";
            if (Response != null && Response.TryGetValue("result_code", out JToken respCode)) {
                value = respCode.ToString();
            }

            return value;
        }


        public bool setResultCode(EResultCodes resultCode)
        {
            bool setOk = false;
            // This is a reverse lookup by value, so the first key that matches wins.
            // A value with no key in the table is not found, which returns false.
            string strCode = ResultCodes.FirstOrDefault(resCode => resCode.Value == resultCode).Key;
            if (strCode != null) {
                if (Response == null) {
                    Response = new JObject();
                }
                // Stores the code's text form, so a later GetResultCode call maps it back to the
                // same value.
                Response["result_code"] = strCode;
                setOk = true;
            }
            return setOk;
        }
        public bool hasData()
        {
            return Response.ContainsKey("data");
        }
        /// <summary>
        /// ToObject converts the "data" token into T using the default serializer.
        /// </summary>
        public T getDataAs<T>()
        {

            return Response["data"].ToObject<T>();
        }
        public string getDataAsString()
        {
            string retString = null;
            if(hasData()) {
                retString = Response["data"].ToString();
            }
            return retString;
        }
       
    }
}
