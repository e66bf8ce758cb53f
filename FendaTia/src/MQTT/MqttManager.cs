/*
 * Keeps one shared MQTT connection over TLS to a broker whose address and credentials come from a
 * cloud auth request, and turns incoming JSON messages into three events. CreateAndStart fetches
 * the auth info, builds the single instance, sets the handlers, connects, subscribes to the user's
 * direct topic and only then attaches the receive handler. getInstance returns that instance
 * afterwards. Subscribing first reconnects and resubscribes if the link has dropped, using the
 * stored client id and auth. Outgoing data goes either to a per-session MQTT topic or, on the
 * legacy path, as an HTTP form POST. StopAndDispose disconnects and clears the instance so
 * CreateAndStart can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using System.Net.Http;
using System.Net.Http.Headers;
using FendaTia.JSONElements;
using FendaTia.BelbedexHttp;
using Newtonsoft.Json.Linq;
using FendaTia.Properties;
using USharpShared;

namespace FendaTia.MQTT
{
    public class MqttManager
    {
        // MQTT Manager is a singleton
        private static MqttManager mInstance = null;

        /// <summary>
        /// Created unconnected in the constructor; ConnectAsync connects it and StopAndDispose
        /// disposes it.
        /// </summary>
        private IMqttClient mqttClient;
        /// <summary>
        /// Kept so ensureClientConnected can reconnect to the same server with the same
        /// credentials.
        /// </summary>
        private JSONMqttAuth mAuth = null;
        /// <summary>
        /// Loaded by ConnectAsync; while it is null, validateCertificate rejects any certificate
        /// that has policy errors.
        /// </summary>
        private X509Certificate2 mCaCert = null;
        /// <summary>
        /// Flag values for GetDirectCommunicationTopic: MESSAGES_FROM_DEVICE selects the "/device"
        /// suffix, and any other value selects "/tool".
        /// </summary>
        public const int MESSAGES_FROM_DEVICE = 1;
        public const int MESSAGES_TO_DEVICE = 2;

        // Defining events and handlers to them
        public delegate void SiteListChangedOnBelbedexCloudEventHandler(object sender, JObject args);
        /// <summary>
        /// Raised by HandleReceivedMessage when message_type is "site_list_changed". CreateAndStart
        /// and setCallbacks assign this event instead of adding to it, so a new handler replaces
        /// the earlier ones.
        /// </summary>
        public event SiteListChangedOnBelbedexCloudEventHandler SiteListChangedOnBelbedexCloud;
        protected virtual void OnSiteListChangedOnBelbedexCloud(JObject args)
        {
            SiteListChangedOnBelbedexCloud?.Invoke(this, args);
        }

        public delegate void SiteStateChangedOnBelbedexCloudEventHandler(object sender, JObject args);
        /// <summary>
        /// Raised by HandleReceivedMessage when message_type is "site_state_changed".
        /// </summary>
        public event SiteStateChangedOnBelbedexCloudEventHandler SiteStateChangedOnBelbedexCloud;
        protected virtual void OnSiteStateChangedOnBelbedexCloud(JObject args)
        {
            SiteStateChangedOnBelbedexCloud?.Invoke(this, args);
        }

        public delegate void ConfigMessageReceivedEventHandler(object sender, JObject args, String topic);
        /// <summary>
        /// Raised for every parsed message whose message_type is neither site-list nor site-state,
        /// together with the topic it arrived on.
        /// </summary>
        public event ConfigMessageReceivedEventHandler ConfigMessageReceived;
        protected virtual void OnConfigMessageReceived(JObject args, string topic)
        {
            ConfigMessageReceived?.Invoke(this, args, topic);
        }

        // Member variables
        public bool hasErrors { get; private set; } = true;
       
        /// <summary>
        /// Used to rebuild the "CALLMEAPI/direct/" topic when ensureClientConnected resubscribes
        /// after a reconnect.
        /// </summary>
        private String mUserId = "";
        /// <summary>
        /// Reused as the MQTT client id on every reconnect.
        /// </summary>
        private String mClientId = "";

        // Private constructor created by CreateAndStart static function
        private MqttManager( JSONMqttAuth auth, string clientId, string userId)
        {
            mAuth = auth;
            mClientId = clientId;
            mUserId = userId;
            
            var factory = new MqttFactory();
            mqttClient = factory.CreateMqttClient();
        }
        
       

        // Static functions
        public static MqttManager getInstance()
        {
            return MqttManager.mInstance;
        }

        /// <summary>
        /// Throws if an instance already exists or the auth request returns null. Returns false
        /// when the connection fails; in that case the new instance is disposed and the shared
        /// reference cleared. A null handler argument leaves that event without a subscriber, so
        /// its ?.Invoke does nothing.
        /// </summary>
        public static async Task<bool> CreateAndStart(string clientId, string userId, SiteListChangedOnBelbedexCloudEventHandler siteListChangedEventHandler, SiteStateChangedOnBelbedexCloudEventHandler siteStatusChangedEventHandler, ConfigMessageReceivedEventHandler configMessageReceivedEventHandler = null)
        {
            bool isOk = false;

            if (MqttManager.mInstance == null)
            {
                // Waits synchronously for the auth info inside this async method.
                JSONMqttAuth auth = BelbedexCloudAuth.GetMqttAuthInfo().GetAwaiter().GetResult();
                if (auth != null)
                {
                    // Create instance of MQTT Manager
                    MqttManager.mInstance = new MqttManager(auth, clientId, userId);

                    // Initialize callbacks and connecte to MQTT server
                    if (siteListChangedEventHandler != null)
                    {
                        mInstance.SiteListChangedOnBelbedexCloud = siteListChangedEventHandler;
                    }
                    if (siteStatusChangedEventHandler != null)
                    {
                        mInstance.SiteStateChangedOnBelbedexCloud = siteStatusChangedEventHandler;
                    }
                    if (configMessageReceivedEventHandler != null)
                    {
                        mInstance.ConfigMessageReceived = configMessageReceivedEventHandler;
                    }
                    Logger.log("Creating MQTT manager");
                    await mInstance.ConnectAsync(clientId, auth);
                    Logger.log("MQTT connected");
                    // hasErrors is false only if ConnectAsync got through its whole try block.
                    if (mInstance.hasErrors == false)
                    {
                        // Subscribe to topic
                        bool subOk = await mInstance.SubscribeAsync("CALLMEAPI/direct/" + userId);
                        Logger.log("Subscribed to topic CALLMEAPI/direct/" + userId + " ok=" + subOk);

                        // Handle messages according to topic subscribed, when a message will arrive
                        mInstance.mqttClient.ApplicationMessageReceivedAsync += mInstance.HandleReceivedMessage;

                        isOk = true;
                    }
                    else
                    {
                        // StopAndDispose resets the shared instance to null, so a later
                        // CreateAndStart call can try again.
                        await MqttManager.mInstance.StopAndDispose();
                    }

                }
                else
                {
                    throw new Exception("MQTT Authentication request falied!");
                }
            }
            else
            {
                throw new Exception("MQTT Manager already instantiated!");
            }

            return isOk;
        }

       /// <summary>
       /// Returns true at once when TLS reports no policy errors. Otherwise it tolerates only chain
       /// errors, and only if a chain built with the bundled CA ends at that exact CA. Example: a
       /// server certificate signed by the bundled CA, which is not in the system store, gives
       /// RemoteCertificateChainErrors; the chain builds with the CA as its last element, the
       /// thumbprints match, and the method returns true.
       /// </summary>
       private bool validateCertificate(MqttClientCertificateValidationEventArgs args)
       {
           if (args.SslPolicyErrors == SslPolicyErrors.None)
           {
               return true;
           }
           // A missing certificate or missing CA leaves nothing to compare against, so anything
           // other than a clean policy result is rejected.
           // A certificate issued for another host name is rejected as well.
           if (args.Certificate == null || mCaCert == null || (args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0
               || (args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
           {
               return false;
           }

           // Accept only server certificates issued by the bundled CA
           using (var chain = new X509Chain())
           {
               // Revocation is not checked, so missing revocation data cannot make the build fail.
               chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
               // Lets a chain that ends in a root outside the system store build; the thumbprint
               // comparison below then pins that root to the bundled CA.
               chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
               chain.ChainPolicy.ExtraStore.Add(mCaCert);
               if (!chain.Build(new X509Certificate2(args.Certificate)))
               {
                   return false;
               }
               // The last element of a built chain is its root.
               X509ChainElement root = chain.ChainElements[chain.ChainElements.Count - 1];
               return string.Equals(root.Certificate.Thumbprint, mCaCert.Thumbprint, StringComparison.OrdinalIgnoreCase);
           }
       }
    


        /// <summary>
        /// Loads the CA from resources on every call, replacing mCaCert, then connects with TLS 1.2
        /// to port 9883 on the auth server address with clean session. hasErrors is set to true
        /// before connecting and back to false only once the client reports it is connected. Any
        /// exception is swallowed and leaves hasErrors true, so callers check the flag instead of
        /// catching.
        /// </summary>
        private async Task ConnectAsync(string clientId, JSONMqttAuth auth)
        {
            // 1. Create client options object
            var caCert = new X509Certificate2();
            caCert.Import(Resources.cacert);
            mCaCert = caCert;
            List<X509Certificate2> certsList = new List<X509Certificate2>();
            // A copy of the CA certificate is handed over as the client certificate list.
            certsList.Add(new X509Certificate2(caCert));
            var tlsOptions = new MqttClientTlsOptionsBuilder()
                .UseTls(true)
                .WithSslProtocols(SslProtocols.Tls12)
                .WithIgnoreCertificateRevocationErrors(true)
                .WithIgnoreCertificateChainErrors(false)
                .WithClientCertificates(certsList)
                .WithCertificateValidationHandler(validateCertificate)
                .Build();

            // Clean session means the broker keeps no subscriptions across connections, which is
            // why the reconnect path subscribes again.
            var options = new MqttClientOptionsBuilder()
                .WithClientId(clientId)
                .WithTcpServer(auth.srv_ip, 9883)
                .WithCredentials(auth.srv_username, auth.srv_psw)
                .WithTlsOptions(tlsOptions)
                .WithCleanSession(true)
                .Build();


           
            try
            {
                hasErrors = true;


                // 2. Connect Client
                
                await mqttClient.ConnectAsync(options, CancellationToken.None);
           

                // Ora il codice qui sotto controlla che il client si sia connesso a MQTT, nel caso non servisse lo si può commentare
                while (mqttClient.IsConnected == false)
                {
                    // Checks IsConnected once per second, blocking the current thread, until the
                    // client reports a connection.
                    Console.Write("Waiting for MQTT Connection");
                    System.Threading.Thread.Sleep(1000);                   
                }

                Console.Write("MQTT Connection done!");

               
                hasErrors = false;

            }
            catch(Exception e)
            {
            }

        }

        /// <summary>
        /// Returns true at once when already connected. Otherwise it reconnects the shared instance
        /// and resubscribes to the direct topic. That resubscribe calls SubscribeAsync, which calls
        /// this method again; the link is up by then, so the inner call returns true without
        /// recursing further.
        /// </summary>
        private async Task<bool> ensureClientConnected()
        {
            bool isOk = true;

            if (mqttClient == null || !mqttClient.IsConnected)
            {
                isOk = false;


                // Try to reconnect
                Logger.log("MQTT is not connected, trying to reconnect.");
                await mInstance.ConnectAsync(mClientId, mAuth);
                Logger.log("MQTT connected, check errors");
                if (mInstance.hasErrors == false)
                {
                    // Re-Subscribe to topic
                    await mInstance.SubscribeAsync("CALLMEAPI/direct/" + mUserId);
                    Logger.log("Subscribed to topic CALLMEAPI/direct/" + mUserId);
                    isOk = true;
                }
                else
                {
                    Logger.log("There were errors...");
                }


            }

            return isOk;
        }

        /// <summary>
        /// Returns false if reconnection fails or any exception occurs. Otherwise it returns true
        /// only when every result code the broker returns is a granted QoS level.
        /// </summary>
        public async Task<bool> SubscribeAsync(string topic)
        {
            try
            {
                // Verifica che il client sia ancora connesso
                if (!await ensureClientConnected())
                    return false;

                var subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                    .WithTopicFilter(
                        f => f.WithTopic(topic))
                    .Build();

                var response = await mqttClient.SubscribeAsync(subscribeOptions, CancellationToken.None);

                // All returns true for an empty result list.
                return response.Items.All(x =>
                    x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS0 ||
                    x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS1 ||
                    x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS2);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore durante la sottoscrizione: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Unlike SubscribeAsync, this does not check or restore the connection first. It returns
        /// true only for the Success reason code, and any exception yields false.
        /// </summary>
        public async Task<bool> DirectPublishAsync(string topic, string payload)
        {
            try
            {
                var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(payload)
                    .Build();

                var result = await mqttClient.PublishAsync(applicationMessage, CancellationToken.None);
                return result.ReasonCode == MqttClientPublishReasonCode.Success;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore durante il publish: " + ex.Message);
                return false;
            }
        }
        

        // Message callback
        private Task HandleReceivedMessage(MqttApplicationMessageReceivedEventArgs e)
        {
            try {
                Console.WriteLine($"Received message on topic {e.ApplicationMessage.Topic}: {Encoding.UTF8.GetString(e.ApplicationMessage.Payload)}");
                // Invalid JSON, or a missing message_type (ToString on null), throws; the empty
                // catch below then drops the message without raising any event.
                var obj = JObject.Parse(Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
                if (obj["message_type"].ToString() == "site_list_changed")
                {
                    OnSiteListChangedOnBelbedexCloud(obj);
                }
                else
                if (obj["message_type"].ToString() == "site_state_changed")
                {
                    OnSiteStateChangedOnBelbedexCloud(obj);
                }
                else
                {
                    // Any other message_type falls through to the config event, together with the
                    // topic it arrived on.
                    OnConfigMessageReceived(obj, e.ApplicationMessage.Topic);
                }
            }
            catch { }
           
            // The handlers run synchronously before this point, so an already-completed task is
            // returned.
            return Task.CompletedTask;
        }

        // Dispose mqttClient
        public async Task StopAndDispose()
        {
            try
            {
                // Disconnects only a connected client but disposes it either way. If
                // DisconnectAsync throws, the dispose and the reset of the shared instance are
                // skipped.
                if (mqttClient != null && mqttClient.IsConnected)
                {
                    await mqttClient.DisconnectAsync();
                }
                mqttClient?.Dispose();
                MqttManager.mInstance = null;
            }
            catch (Exception e)
            {
                Logger.log("Exception disposing MQTT, ignoring");
            }
        }

        /// <summary>
        /// Acts on the shared instance, not on this. A null argument keeps the existing handler for
        /// that event, and the method always returns true.
        /// </summary>
        public bool setCallbacks(SiteListChangedOnBelbedexCloudEventHandler siteListChangedEventHandler, SiteStateChangedOnBelbedexCloudEventHandler siteStatusChangedEventHandler, ConfigMessageReceivedEventHandler configMessageReceivedEventHandler)
        {
            if (siteListChangedEventHandler != null)
            {
                mInstance.SiteListChangedOnBelbedexCloud = siteListChangedEventHandler;
            }
            if (siteStatusChangedEventHandler != null)
            {
                mInstance.SiteStateChangedOnBelbedexCloud = siteStatusChangedEventHandler;
            }
            if (configMessageReceivedEventHandler != null)
            {
                mInstance.ConfigMessageReceived = configMessageReceivedEventHandler;
            }

            return true;
        }


        public string GetDirectCommunicationTopic(string uid, string sessionID, int flag)
        {
            // Example: uid "abc", sessionID "s1" and MESSAGES_TO_DEVICE give
            // "abc/remote_management/s1/tool".
            return uid + "/remote_management/" + sessionID +(flag== MESSAGES_FROM_DEVICE ? "/device":"/tool");
        }
        // Utilty functions
        public async Task<bool> PublishAsync(string uid, string payload, string sessionID)
        {
            bool isOk = true;
            // Keeps only the text before the first slash: "abc/x/y" becomes "abc", and a uid
            // without a slash stays unchanged.
            uid = uid.Split('/')[0];
            // Build topic string (removing subtopic selector from UID)
            var topic = GetDirectCommunicationTopic(uid,sessionID, MESSAGES_TO_DEVICE);
            isOk = await DirectPublishAsync(topic, payload);
            Logger.log($"MQTT publishAsync (HTTPS) on topic {topic}, payload is <-- {payload} -->");

            return isOk;
        }

        /// <summary>
        /// Does not use MQTT at all. It posts the first topic segment as uid and the payload as
        /// ice_sdp_cli to a path relative to the shared HTTP client. It returns true only for a
        /// success status code; exceptions from PostAsync are not caught.
        /// </summary>
        public async Task<bool> PublishAsyncLegacy(string topic, string payload)
        {
            bool isOk = true;
            String uid = topic.Split('/')[0];

            // Storing message to backend
            HttpResponseMessage response;
            FormUrlEncodedContent  formContent = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                {"uid", uid},
                {"ice_sdp_cli", payload }
            });
            formContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            response = await BelbedexHttpClient.Client.PostAsync("webapi/private/index.php/iotc_connect/", formContent);

            Logger.log($"MQTT publishAsync (HTTPS) on topic {topic}, payload is <-- {payload} -->");

            if (!response.IsSuccessStatusCode)
            {
                isOk = false;
            }
            return isOk;
        }


    }
}
