/*
 * Wraps an HTTP reply as a status code plus a parsed JSON token. readResponse reads the body
 * stream into a JToken. The getters then check the status or convert that token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;

namespace FendaTia.JSONElements
{
    public class JSONHttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public JToken Response;

        public static async Task<JSONHttpResponse> readResponse(HttpResponseMessage httpResponse)
        {
            var serverResp = new JSONHttpResponse();

            // With no Content, StatusCode stays at its default of 0, so isSuccess returns false.
            if (httpResponse.Content != null)
            {
                serverResp.StatusCode = httpResponse.StatusCode;
                try
                {
                    var reader = new JsonTextReader(new System.IO.StreamReader(await httpResponse.Content.ReadAsStreamAsync()));
                    serverResp.Response = JsonSerializer.CreateDefault().Deserialize<JToken>(reader);
                }
                catch
                {
                    serverResp.StatusCode = httpResponse.StatusCode;
                }
            }

            return serverResp;
        }

        public bool isSuccess()
        {
            // Only 200 and 202 count as success. A 201 or 204 returns false.
            return this.StatusCode == HttpStatusCode.OK || this.StatusCode == HttpStatusCode.Accepted;
        }

        public bool hasData()
        {
            return this.Response != null;
        }
        /// <summary>
        /// Any failure returns default(T), including a null Response, whose NullReferenceException
        /// is caught here.
        /// </summary>
        public T getDataAsObject<T>()
        {
            T ret = default(T);
            try
            {
                ret = this.Response.ToObject<T>();
            }
            catch
            {
             }
            return ret;
        }
        public string getDataAsString()
        {
            string ret = null;
            if (this.hasData())
                ret = this.Response.ToString();

            return ret;
        }
    }
}
