/*
 * Runs one cloud sync of a site's encrypted configuration behind a progress window.
 * ManageBelbedexCloudSync copies its arguments into instance fields and then hands
 * ManageSyncWorker to WaitWindow.Show. The fields are the only channel between the two methods, so
 * they must be set before Show runs. The worker picks the host list, logs in, fetches the user
 * profile and opens the share for the site UID. It then downloads and decrypts the site XML,
 * stamps three version attributes on its site element, re-encrypts it and uploads it. Success
 * reaches the caller only as ERR_OK in e.Result.
 */
using System;
using System.IO;

using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using System.Net;
using System.Xml;

using USharpShared;
using ZalneTro;
using FendaTia.BelbedexHttp;
using static USharpShared.SharedUtils;
using FendaTia.JSONElements;

namespace SyncWorker
{
    public class NorviDorConfigSync : Form
    {

        /// <summary>
        /// These index allClouds and must stay in step with its order: production list first, then
        /// pre-production, then development.
        /// </summary>
        private const int CLOUD_PROD = 0;
        private const int CLOUD_PEPROD = 1;
        private const int CLOUD_DEV = 2;

        private static NorviDorConfigSync mInstance = null;

        /// <summary>
        /// The worker only ever puts these two values in e.Result, and the caller treats anything
        /// other than ERR_OK as failure.
        /// </summary>
        public const int ERR_OK = 1;
        public const int ERR_GENERIC = -8;

        private int mCloudRegion;
        private int mCloudIndex;
        private string mNorviDorUID = "";
        private string mUsername = "";
        private string mPassword = "";
        private string mUPTKVersion = "";
        private string mSCLVersion = "";
        private string mFamily = "";

        /// <summary>
        /// Each environment lists two hosts; the whole array goes to setBelbedexHttpClientBase
        /// together with mCloudRegion.
        /// </summary>
        private static string[] cloudProd = { "www.cloud-eu.example", "www.cloud-cn.example"};
        private static string[] cloudPreProd = { "cloud-preprod-eu.example", "cloud-preprod-cn.example" };
        private static string[] cloudDev = { "cloud-dev-eu.example", "cloud-dev-cn.example" };

        private static string[][] allClouds = {cloudProd, cloudPreProd, cloudDev};

        public NorviDorConfigSync()
        {
            mInstance = this;
        }

        public bool ManageBelbedexCloudSync(string family, 
                                                                    string norvidorUID, 
                                                                    string uptkversion, 
                                                                    string SCLVersion, 
                                                                    string username, 
                                                                    string password, 
                                                                    string environment, 
                                                                    int cloudRegion)
        {
            bool ret = false;

            mNorviDorUID = norvidorUID;
            mUsername = username;
            mPassword = password;
            // Maps the environment text to a cloud index: "release" gives 0 and "qac" gives 1. Any
            // other value, including an empty or null string, falls back to 2.
            mCloudIndex = (environment == "release") ? CLOUD_PROD : (environment == "qac" ? CLOUD_PEPROD : CLOUD_DEV);
            mCloudRegion = cloudRegion;

            mUPTKVersion = uptkversion;
            mSCLVersion = SCLVersion;

            mFamily = family;


            int result = (int)ERR_GENERIC;

            try
            {
                // Show's result is cast to int. If Show throws, the exception is swallowed and
                // result stays ERR_GENERIC, so the method returns false.
                result = (int)WaitWindow.Show(ManageSyncWorker, T.getText("STR_CLOUD_SYNC_IN_PROGRESS"), false);

            }
            catch (Exception) { }
            if (result == ERR_OK)
            {
                ret = true;
            }

            return ret;
        }

        private void ManageSyncWorker(object sender, WaitWindowEventArgs e)
        {
		    // Failure is preset so that every path that stops early reports ERR_GENERIC without
		    // reaching the catch: a non-OK login, a null profile or null XML. Those paths change
		    // neither the progress bar nor the window text.
		    e.Result = ERR_GENERIC;

            Thread.Sleep(1000);

            WaitWindow.Instance.setProgress(10);
            WaitWindow.Instance.setText(T.getText("STR_CLOUD_SYNC_IN_PROGRESS"));

            try
            {

                // The base host must be set before any login or share call, because those calls
                // use it. The "belbedexCloud" setting (host[:port], stored by IITLauncher from its update
                // manifest) replaces the hosts of the environment, as BrinoRex's urmetCloud= argument does.
                string cloudHost = SharedGlobal.SettingsManager.GetAppSetting<string>("belbedexCloud");
                // A non-empty setting becomes a one-element host list; otherwise the index chosen
                // from the environment picks a list. Example: environment "qac" with an empty
                // setting selects allClouds[1].
                BelbedexHttpClient.setBelbedexHttpClientBase(cloudHost != "" ? new string[] { cloudHost } : allClouds[mCloudIndex], mCloudRegion, "");

                // GetAwaiter().GetResult() blocks this worker until the call finishes and rethrows
                // any fault as its original exception, which lands in the catch below.
                HttpStatusCode result = BelbedexCloudAuth.UserLogin(mUsername, mPassword).GetAwaiter().GetResult();

                WaitWindow.Instance.setProgress(30);

                if (HttpStatusCode.OK == result)
                {

                    // The profile is fetched only after an OK login; a null profile leaves
                    // ERR_GENERIC in place.
                    JSONAdministrator admin = BelbedexCloudAuth.GetUserProfile().GetAwaiter().GetResult();

                    if (admin != null)
                    {
                        WaitWindow.Instance.setProgress(50);

                        // Create is awaited before getInstance is used for the read and write of
                        // the site data below.
                        BelbedexCloudShare.Create(admin, mNorviDorUID, "").GetAwaiter().GetResult();
                        string kxmlCrypted = BelbedexCloudShare.getInstance().GetSiteKXMLData(mNorviDorUID, true).GetAwaiter().GetResult();
                        // A null download skips the whole update and leaves ERR_GENERIC.
                        if (kxmlCrypted != null)
                        {
                            // The same key decrypts here and encrypts before the upload, so the
                            // uploaded text can be read back by the next sync.
                            string kxml = StringCipher.ForkDecrypt(kxmlCrypted, "KXML_CIPHER_KEY_PLACEHOLDER");

                            XmlDocument kxmlDoc = new XmlDocument();
                            kxmlDoc.LoadXml(kxml);
                            // "//site" matches the first site element at any depth. SetAttribute
                            // overwrites any existing attribute of the same name, so repeated
                            // syncs replace rather than add.
                            XmlElement siteElement = kxmlDoc.SelectSingleNode("//site") as XmlElement;
                            if (siteElement != null)
                            {
                                siteElement.SetAttribute("norvidor_family", mFamily);
                                siteElement.SetAttribute("uptk_version", mUPTKVersion);
                                siteElement.SetAttribute("scl_version", mSCLVersion);
                            }
                            else
                            {
                                // A missing site element is raised as an exception so that the
                                // catch marks the sync failed and nothing is uploaded.
                                throw new Exception("Elemento 'site' non trovato nel KXML");
                            }
                            // OuterXml re-serializes the whole edited document, not only the site
                            // element.
                            kxml = kxmlDoc.OuterXml;

                            WaitWindow.Instance.setProgress(75);

                            string kxmlCryptedNew = StringCipher.ForkEncrypt(kxml, "KXML_CIPHER_KEY_PLACEHOLDER");

                            BelbedexCloudShare.getInstance().SetSiteKXMLData(kxmlCryptedNew, mNorviDorUID, true).GetAwaiter().GetResult();

                            WaitWindow.Instance.setText(T.getText("STR_CLOUD_SYNC_DONE"));

                            WaitWindow.Instance.setProgress(100);
                            // The pause keeps the done text and full bar visible before the worker
                            // returns.
                            Thread.Sleep(3000);

                            e.Result = ERR_OK;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception from host setup, login, decryption, XML parsing or upload ends
                // here. The bar is filled and the failure text is held for three seconds.
                e.Result = ERR_GENERIC;

                WaitWindow.Instance.setProgress(100);
                WaitWindow.Instance.setText(T.getText("STR_CLOUD_SYNC_FAILED"));
                Thread.Sleep(3000);
            }
        }
    }
}
