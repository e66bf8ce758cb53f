/*
 * Holds the MQTT server address and credentials read from a JObject. A key missing from the object
 * yields null for that property.
 */
using Newtonsoft.Json.Linq;

namespace FendaTia.JSONElements
{
    public class JSONMqttAuth
    {
        public string srv_ip { get; set; }
        public string srv_username { get; set; }
        public string srv_psw { get; set; }
        public static JSONMqttAuth fromJObject(JObject jo)
        {
            return new JSONMqttAuth
            {
                srv_ip = (string)jo["srv_ip"],
                srv_username = (string)jo["srv_username"],
                srv_psw = (string)jo["srv_psw"]
            };
        }
    }
}
