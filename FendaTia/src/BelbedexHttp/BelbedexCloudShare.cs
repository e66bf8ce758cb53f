/*
 * Keeps one shared, cloud-side view of a site for the signed-in JSONAdministrator, keyed by the
 * site's NorviDor UID. Create builds the single instance and runs GetSiteByNorviDorUID. That
 * lookup fetches the site record, creates the site when the service does not know it, and then
 * fills mSiteID, mSiteName, the KXML flags and passwords, and three per-UID dictionaries of owner
 * state, installer state and site type. Later reads such as CanSiteBetransferred,
 * CanInstallerMakeChanges and the Show*Form factories depend on those cached entries, so a lookup
 * must run first. Transfer and installer calls POST to private endpoints and wrap the reply in
 * TransferResult; KXML data travels gzip-compressed.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FendaTia.JSONElements;
using FendaTia.BelbedexIpvHttp;
using FendaTia.Sharing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using static USharpShared.SharedUtils;
using USharpShared;
using static FendaTia.BelbedexHttp.BelbedexCloudShare;

namespace FendaTia.BelbedexHttp
{
    /// <summary>
    /// The constructor is private, so the only instance is the one Create stores in mInstance and
    /// getInstance returns.
    /// </summary>
    public class BelbedexCloudShare
    {
        /// <summary>
        /// Set per UID by GetSiteByNorviDorUID. Classic means no installer KXML was found, NorviDor
        /// and 2VoiceExt depend on how the decrypted KXML starts, and Unknown is used for a site
        /// created during the lookup or a UID never looked up.
        /// </summary>
        public enum eSiteType
        {
            eSiteTypeUnknown,
            eSiteType2VoiceClassic,
            eSiteTypeNorviDor,
            eSiteType2VoiceExt,
        }

        /// <summary>
        /// Ownership state of one site as read at the last lookup, stored per UID in
        /// mTransferStatus.
        /// </summary>
        public class TransferStatus
        {
            /// <summary>
            /// The alias members share numeric values with the first five, so a comparison against
            /// either name gives the same result.
            /// </summary>
            public enum eTransferStatus
            {
                eError,
                eNotReady,
                eCanBeTransferred,
                eInTransfer,
                eTransferred,
                /// <summary>
                /// Chosen when the site has no pending transfer, the user is not the owner, and the
                /// record has no site_owner or an empty owner email.
                /// </summary>
                eNoOwner,
                // The names the BrinoRex Cloud panel uses for the same states.
                eTransferStatus_OWNED = eCanBeTransferred,
                eTransferStatus_TRANSFERRING = eInTransfer,
                eTransferStatus_LIMITED = eTransferred,
                eTransferStatus_ERROR = eError
            };

            /// <summary>
            /// Stays eNotReady until a lookup assigns a state.
            /// </summary>
            public eTransferStatus status = eTransferStatus.eNotReady;
            public string currentOwner = "";
            public string currentOwnerName = "";
            public string proposedOwner = "";
            public string proposedOwnerName = "";
            public TransferStatus()
            {
                // The proposed owner starts as the bracketed STR_UNKNOWN text and is replaced only
                // when a lookup reads an in_transfer_to record.
                proposedOwner = "[" + T.getText("STR_UNKNOWN") + "]";
                proposedOwnerName = "";
            }

            /// <summary>
            /// Joins the fields with no separators. For example, eInTransfer with owner "a@x", name
            /// "A B", proposed "c@x" and name "C D" gives "eInTransfera@xA Bc@xC D".
            /// </summary>
            public string GetHash()
            {
                return status.ToString() + currentOwner + currentOwnerName + proposedOwner + proposedOwnerName;
            }

            public override string ToString()
            {
                return "TransferStatus: \n" +
                       $"- Status: {status}\n" +
                       $"- Current Owner: {currentOwner}\n" +
                       $"- Current Owner Name: {currentOwnerName}\n" +
                       $"- Proposed Owner: {proposedOwner}\n" +
                       $"- Proposed Owner Name: {proposedOwnerName}";
            }
        }

        /// <summary>
        /// Installer-role state of one site as read at the last lookup, stored per UID in
        /// mInstallerTransferStatus.
        /// </summary>
        public class InstallerTransferStatus
        {
            public enum eInstallerTransferStatus
            {
                eError,
                eIsBlank,
                eIamInstaller,
                eInTransfer,
                eIamNotInstaller,
                // The names the BrinoRex Cloud panel and Global use for the same states.
                eInstallerTransferStatus_LIMITED = eIamInstaller,
                eInstallerTransferStatus_NO_INSTALLER = eIamNotInstaller,
                eInstallerTransferStatus_UNKNOWN = eIsBlank,
                eInstallerTransferStatus_TRANSFERRING = eInTransfer,
                eInstallerTransferStatus_ERROR = eError,
                /// <summary>
                /// These three aliases map service wording onto eIamInstaller, eInTransfer and
                /// eIamNotInstaller, so they compare equal to those members.
                /// </summary>
                undefined = eIamInstaller,
                ING = eInTransfer,
                FAIL = eIamNotInstaller
            };

            /// <summary>
            /// True when the site_installer record has enabled equal to "1", or when the current
            /// user has just claimed the role through IAmInstaller.
            /// </summary>
            public bool installerEnabled = false;
            public eInstallerTransferStatus status = eInstallerTransferStatus.eIsBlank;
            public string currentInstaller = "";
            public string currentInstallerName = "";
            public string proposedInstaller = "";
            public string proposedInstallerName = "";
            /// <summary>
            /// Taken from started_by of in_installer_transfer_to and empty otherwise.
            /// </summary>
            public string installerTransferStarter = "";
            public InstallerTransferStatus ()
            {
                proposedInstaller = "[" + T.getText("STR_UNKNOWN") + "]";
                proposedInstallerName = "";
            }

            /// <summary>
            /// Like GetHash on TransferStatus, but it also appends the enabled flag as "True" or
            /// "False" and the transfer starter, so a change in either gives a different string.
            /// </summary>
            public string getHash()
            {
                return status.ToString() + currentInstaller + currentInstallerName + proposedInstaller + proposedInstallerName + installerEnabled.ToString() + installerTransferStarter;
            }

            public override string ToString()
            {
                return "InstallerTransferStatus: \n" +
                       $"- Status: {status}\n" +
                       $"- Current Installer: {currentInstaller}\n" +
                       $"- Current Installer Name: {currentInstallerName}\n" +
                       $"- Proposed Installer: {proposedInstaller}\n" +
                       $"- Proposed Installer Name: {proposedInstallerName}\n" +
                       $"- Installer Enabled: {installerEnabled}\n" +
                       $"- Installer Transfer Starter: {installerTransferStarter}";
            }
        }
        /// <summary>
        /// Outcome of one ownership or installer call. The four constructors cover the default
        /// failure, an explicit result, a parsed service reply and a bare HTTP status.
        /// </summary>
        public class TransferResult
        {
            /// <summary>
            /// These initial values are always overwritten, because every constructor assigns both
            /// fields.
            /// </summary>
            private bool isSuccess = true;
            private string errorMessage = "";

            /// <summary>
            /// The default is a failure carrying the STR_UNKNOWN_ERROR text.
            /// </summary>
            public TransferResult()
            {
                this.isSuccess = false;
                this.errorMessage = T.getText("STR_UNKNOWN_ERROR");
            }

            public TransferResult(bool succ, string err)
            {
                this.isSuccess = succ;
                this.errorMessage = err;
            }

            /// <summary>
            /// Expects an object whose "data" member has "result" and "error"; success requires
            /// result to be exactly "OK". A null jResult, a missing data member or a non-object
            /// data member throws, and the catch turns that into a failure. A missing "error"
            /// leaves errorMessage null.
            /// </summary>
            public TransferResult(JObject jResult)
            {
                try
                {
                    jResult = (JObject)(jResult.GetValue("data"));
                    this.isSuccess = (string)jResult.GetValue("result") == "OK";
                    this.errorMessage = (string)jResult.GetValue("error");
                    // Known service error codes are replaced with STR_ text keys, and any other
                    // code is kept as the raw string. site_already_in_transfer and
                    // site_ownership_in_transfer map to the same key.
                    if (errorMessage == "site_does_not_exist")
                    {
                        errorMessage = T.getText("STR_SITE_DOES_NOT_EXIST");
                    }
                    else if (errorMessage == "new_admin_does_not_exist")
                    {
                        errorMessage = T.getText("STR_PERMISSION_ERROR_UNKNOWN_USER"); 
                    }
                    else if (errorMessage == "new_installer_does_not_exist")
                    {
                        errorMessage = T.getText("STR_PERMISSION_ERROR_UNKNOWN_INSTALLER");
                    }
                    else if (errorMessage == "target_not_installer")
                    {
                        errorMessage = T.getText("STR_PERMISSION_ERROR_TARGET_NOT_INSTALLER");
                    }
                    else if (errorMessage == "site_not_owned")
                    {
                        errorMessage = T.getText("STR_SITE_NOT_OWNED");
                    }
                    else if (errorMessage == "site_already_in_transfer")
                    {
                        errorMessage = T.getText("STR_ERROR_SITE_ALREADY_IN_TRANSFER");
                    }
                    else if (errorMessage == "installer_already_in_transfer")
                    {
                        errorMessage = T.getText("STR_ERROR_INSTALLER_ALREADY_IN_TRANSFER");
                    }
                    else if (errorMessage == "site_ownership_in_transfer")
                    {
                        errorMessage = T.getText("STR_ERROR_SITE_ALREADY_IN_TRANSFER");
                    }
                    else if (errorMessage == "receiver_already_installer")
                    {
                        errorMessage = T.getText("STR_ERROR_RECEIVER_ALREADY_INSTALLER");
                    }
                }
                catch
                {
                    this.isSuccess = false;
                    this.errorMessage = T.getText("STR_ERROR_UNKNOWN");
                }
            }

            /// <summary>
            /// Always a failure. BadRequest and Forbidden get their own text; any other status is
            /// shown by name and number, e.g. "NotFound (404)".
            /// </summary>
            public TransferResult(System.Net.HttpStatusCode status)
            {
                this.isSuccess = false;
                switch (status)
                {
                    case System.Net.HttpStatusCode.BadRequest:
                        this.errorMessage = T.getText("STR_ERROR_INVALID_PARAMETERS");
                        break;
                    case System.Net.HttpStatusCode.Forbidden:
                        this.errorMessage = T.getText("STR_ERROR_PERMISSION_DENIED");
                        break;
                    default:
                        this.errorMessage = status.ToString() + " (" + ((int)status).ToString() + ")";
                        break;
                }
            }

            public string GetError()
            {
                return errorMessage;
            }

            public bool IsSuccess()
            {
                return isSuccess;
            }
        }

        /// <summary>
        /// Same layout as TransferResult but with fewer mapped codes. Here
        /// new_installer_does_not_exist maps to STR_PERMISSION_ERROR_UNKNOWN_USER rather than the
        /// installer-specific key.
        /// </summary>
        public class InstallerTransferResult
        {
            private bool isSuccess = true;
            private string errorMessage = "";

            public InstallerTransferResult()
            {
                this.isSuccess = false;
                this.errorMessage = T.getText("STR_UNKNOWN_ERROR");
            }

            public InstallerTransferResult(bool succ, string err)
            {
                this.isSuccess = succ;
                this.errorMessage = err;
            }

            public InstallerTransferResult(JObject jResult)
            {
                try
                {
                    jResult = (JObject)(jResult.GetValue("data"));
                    this.isSuccess = (string)jResult.GetValue("result") == "OK";
                    this.errorMessage = (string)jResult.GetValue("error");
                    // Codes not listed here, such as site_already_in_transfer, stay as raw service
                    // strings in this class.
                    if (errorMessage == "site_does_not_exist")
                    {
                        errorMessage = T.getText("STR_SITE_DOES_NOT_EXIST");
                    }
                    else if (errorMessage == "new_installer_does_not_exist")
                    {
                        errorMessage = T.getText("STR_PERMISSION_ERROR_UNKNOWN_USER");
                    }
                    else if (errorMessage == "target_not_installer")
                    {
                        errorMessage = T.getText("STR_PERMISSION_ERROR_TARGET_NOT_INSTALLER");
                    }
                    else if (errorMessage == "site_not_owned")
                    {
                        errorMessage = T.getText("STR_SITE_NOT_OWNED");
                    }
                }
                catch
                {
                    this.isSuccess = false;
                    this.errorMessage = T.getText("STR_ERROR_UNKNOWN");
                }
            }

            /// <summary>
            /// Always a failure; only BadRequest and Forbidden get text, and the rest read like
            /// "Conflict (409)".
            /// </summary>
            public InstallerTransferResult (System.Net.HttpStatusCode status)
            {
                this.isSuccess = false;
                switch (status)
                {
                    case System.Net.HttpStatusCode.BadRequest:
                        this.errorMessage = T.getText("STR_ERROR_INVALID_PARAMETERS");
                        break;
                    case System.Net.HttpStatusCode.Forbidden:
                        this.errorMessage = T.getText("STR_ERROR_PERMISSION_DENIED");
                        break;
                    default:
                        this.errorMessage = status.ToString() + " (" + ((int)status).ToString() + ")";
                        break;
                }
            }

            public string GetError()
            {
                return errorMessage;
            }

            public bool IsSuccess()
            {
                return isSuccess;
            }
        }

        /// <summary>
        /// Assigned only by Create and only while it is still null; nothing in this class clears
        /// it.
        /// </summary>
        private static BelbedexCloudShare mInstance = null;
        private const int MIN_NORVIDOR_UID_LENGTH = 13;
        /// <summary>
        /// The user whose email is compared with the owner and installer emails in every lookup.
        /// setUser replaces it only with a non-null value.
        /// </summary>
        private JSONAdministrator mUser;
        /// <summary>
        /// These three dictionaries are keyed by NorviDor UID and written only by
        /// GetSiteByNorviDorUID, so a UID that was never looked up has no entries.
        /// </summary>
        private Dictionary<string, TransferStatus> mTransferStatus = new Dictionary<string, TransferStatus>();
        private Dictionary<string, InstallerTransferStatus> mInstallerTransferStatus = new Dictionary<string, InstallerTransferStatus>();
        private Dictionary<string, eSiteType> mSiteType = new Dictionary<string, eSiteType>();
        /// <summary>
        /// -1 means no usable site id. TransferSite and TransferInstaller refuse to run while it is
        /// negative, and every lookup resets it on any parse failure.
        /// </summary>
        private int mSiteID = -1;
        private string mSiteName = "";
        /// <summary>
        /// Set from the installer KXML download in GetSiteKXMLData and by a successful installer
        /// upload in SetSiteKXMLData. A lookup reads it to decide eCanBeTransferred.
        /// </summary>
        private bool mHasKXML = false;
        private bool mHasCustomizations = false;
        /// <summary>
        /// Both passwords come from attributes of the first site element of the decrypted installer
        /// KXML, and each lookup clears them before reading.
        /// </summary>
        private string mKXMLInstallerPwd = "";
        private string mKXMLAdminPwd = "";
        private string mNorviDorUID;
        /// <summary>
        /// A named system semaphore with count 1 and maximum 1, so site lookups run one at a time.
        /// GetSiteByNorviDorUID waits on it and releases it on each exit path it handles.
        /// </summary>
        private static Semaphore semaphore = new Semaphore(1, 1, "GetSiteByNorviDorUIDSemaphore");

        private BelbedexCloudShare(JSONAdministrator user, string norvidorUID)
        {
            mUser = user;
            mNorviDorUID = norvidorUID;
        }

        public bool KXMLAvailable()
        {
            return mHasKXML;
        }

        public bool AdminCustomizationsAvailable()
        {
            return mHasCustomizations;
        }

        public string getNorviDorUID()
        {
            return mNorviDorUID;
        }

        public string GetInstallerPassword()
        {
            return mKXMLInstallerPwd;
        }

        public string GetAdminPassword()
        {
            return mKXMLAdminPwd;
        }

        /// <summary>
        /// Returns null until Create has run.
        /// </summary>
        public static BelbedexCloudShare getInstance()
        {
            return mInstance;
        }

        /// <summary>
        /// Only the first call does anything; later calls return at once, and their user and UID
        /// are ignored.
        /// </summary>
        public static async Task Create(JSONAdministrator user, string norvidorUID, string siteName = "")
        {
            if (getInstance() == null)
            {
                try
                {
                    // Release lifts the count to 1 if it is 0. If it is already 1, Release throws
                    // SemaphoreFullException, which the empty catch absorbs, so the first lookup
                    // can always acquire it.
                    semaphore.Release();
                }
                catch
                {
                }

                mInstance = new BelbedexCloudShare(user, norvidorUID);
                // An empty UID skips the lookup, which leaves mSiteID at -1 and the dictionaries
                // empty until SetNorviDorUID is called.
                if (mInstance.mNorviDorUID != string.Empty)
                {
                    await mInstance.GetSiteByNorviDorUID(mInstance.mNorviDorUID, siteName);
                }
                 // The task from DiagnosticInfo.Create is discarded rather than awaited, so its
                 // completion and failures are not observed here.
                 _ = DiagnosticInfo.Create();
            }
        }


        /// <summary>
        /// Needs a site id from a prior lookup. It posts site_id and new_admin_email, and a null
        /// reply body becomes a STR_ERROR_UNKNOWN failure through the TransferResult parser.
        /// </summary>
        public async Task<TransferResult> TransferSite(string targetUser)
        {
            if (this.mSiteID < 0)
                return new TransferResult(false, T.getText("STR_SITE_DOES_NOT_EXIST"));
            var data = new
            {
                site_id = this.mSiteID,
                new_admin_email = targetUser
            };

            string endPoint = "callmeapi/private/transfer_site/";
            StringContent content = new StringContent(JObject.FromObject(data).ToString(), Encoding.UTF8, "application/json");
            TransferResult transferResult = new TransferResult ((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endPoint, content))).getDataAsObject<JObject>());

            return transferResult;
        }

        /// <summary>
        /// Makes a fresh request without the semaphore and without touching cached state. It
        /// returns true only when in_installer_transfer_to is a non-null object, and any network or
        /// parse exception gives false.
        /// </summary>
        public async Task<bool> IsSiteInInstallerTransfer(string norvidorUID)
        {
            bool inTransfer = false;
            try
            {
                HttpResponseMessage hm = await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_by_norvidor_uid/" + norvidorUID);
                JSONHttpResponse hr = new JSONHttpResponse();
                JObject response = (await JSONHttpResponse.readResponse(hm)).getDataAsObject<JObject>();
                JObject jData = (JObject)response.GetValue("data");

                if (((JObject)jData.GetValue("in_installer_transfer_to")) != null)
                {
                    inTransfer = true;
                }
            }
            catch (Exception ex)
            {
            }
            return inTransfer;
        }

        /// <summary>
        /// Main lookup. It either creates the site or reads the existing one, and then stores a
        /// TransferStatus and InstallerTransferStatus for this UID. It returns the HTTP response of
        /// the read, the creation response when a site was created, or a response marked
        /// InternalServerError when the request failed.
        /// </summary>
        public async Task<JSONHttpResponse> GetSiteByNorviDorUID(string norvidorUID, string name = "", string description = "")
        {
            // The wait runs on a pool thread, so the caller's thread is not blocked while another
            // lookup holds the semaphore.
            await Task.Run(() => semaphore.WaitOne());

            // "0" is rejected after acquiring the semaphore, so it is released before throwing to
            // keep the count at 1.
            if (norvidorUID == "0")
            {
                semaphore.Release();
                throw new Exception("Unable to process GetSiteByNorvidorUID on a site with norvidorUID = 0 !");
            }

            Logger.log("BelbedexCloudShare::GetSiteByNorvidorUID " + norvidorUID);

            JSONHttpResponse response = new JSONHttpResponse();
            // Preset to 500 so that an exception before readResponse returns a failure status.
            response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            try
            {
                HttpResponseMessage hm = await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_by_norvidor_uid/" + norvidorUID);

                response = await JSONHttpResponse.readResponse(hm);
                JObject json = response.getDataAsObject<JObject>();

                Logger.log("BelbedexCloudShare::GetSiteByNorvidorUID response: " + (json != null ? json.ToString() : "NULL"));

                TransferStatus transferStatus = new TransferStatus();
                InstallerTransferStatus installerTransferStatus = new InstallerTransferStatus();
                // A null body, or a result_code of UnknownDeviceId or UnknownSiteId, means the
                // service has no site for this UID, so one is created using the name and
                // description passed in.
                if (json == null || (string)json["result_code"] == "UnknownDeviceId" || (string)json["result_code"] == "UnknownSiteId")
                {
                    mSiteID = -1;
                    JSONHttpResponse createResp = await CreateNewSite(name, description, norvidorUID);

                    // When creation fails, nothing is stored for this UID. CanSiteBetransferred
                    // would then throw and GetSiteTransferInfo would return a default.
                    if (createResp.isSuccess() == true)
                    {
                        // A newly created site belongs to the current user and can be transferred
                        // at once, whereas an existing site also needs installer KXML before it
                        // reaches this state.
                        transferStatus.status = TransferStatus.eTransferStatus.eCanBeTransferred;
                        transferStatus.currentOwner = mUser.email;
                        transferStatus.currentOwnerName = mUser.name + " " + mUser.surname;

                        try
                        {
                            JObject createResult = createResp.getDataAsObject<JObject>();
                            JObject jData = (JObject)createResult.GetValue("data");
                            mSiteID = (int)(jData.GetValue("site_id"));
                            mSiteName = (string)(jData.GetValue("name"));

                            // The site must also be registered as a device through
                            // CreateNewDeviceIntoUC. If that fails, or if the creation reply has
                            // no site_id, mSiteID returns to -1 and later transfers are refused.
                            JSONHttpResponse ipvResponse = await BelbedexCloudIpvDevice.CreateNewDeviceIntoUC(mSiteID.ToString(), norvidorUID);
                            if ((ipvResponse.isSuccess()) == false)
                            {
                                mSiteID = -1;
                            }
                        }
                        catch
                        {
                            mSiteID = -1;
                        }

                        installerTransferStatus.currentInstaller = "";
                        installerTransferStatus.currentInstallerName = T.getText("STR_NO_INSTALLER_FOUND");
                        installerTransferStatus.installerEnabled = false;
                        installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIsBlank;
                        // An installer user claims the new site's installer role; if the claim
                        // fails, the blank state set above remains.
                        if (mUser.isInstaller())
                        {
                            TransferResult tr = await IAmInstaller(mSiteID);
                            if (tr.IsSuccess())
                            {
                                installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIamInstaller;
                                installerTransferStatus.currentInstaller = mUser.email;
                                installerTransferStatus.currentInstallerName = mUser.name + " " + mUser.surname;
                                installerTransferStatus.installerEnabled = true;
                            }
                        }

                        // Only this creation path makes the looked-up UID the current one; the
                        // read path below leaves mNorviDorUID unchanged.
                        mNorviDorUID = norvidorUID;
                        mTransferStatus[mNorviDorUID] = transferStatus;
                        mInstallerTransferStatus[mNorviDorUID] = installerTransferStatus;
                        // No KXML has been read for a new site, so its type stays Unknown until
                        // the next lookup.
                        mSiteType[norvidorUID] = eSiteType.eSiteTypeUnknown;
                    }

                    // The creation response is returned in place of the lookup response, and the
                    // semaphore is released once here before leaving.
                    semaphore.Release();
                    return createResp;
                }

                try
                {
                    // A missing or non-object data member, or a missing site_id, leaves mSiteID at
                    // -1 but processing continues, so status can still be read.
                    JObject jData = (JObject)(((JObject)(json["data"])).ToObject<JObject>());
                    mSiteID = (int)(jData.GetValue("site_id"));
                    mSiteName = (string)(jData.GetValue("name"));
                }
                catch
                {
                    mSiteID = -1;
                }
                // These error defaults remain only when no later branch replaces them; for
                // example, the installer status stays eError when the user's IAmInstaller claim
                // fails.
                transferStatus.status = TransferStatus.eTransferStatus.eError;
                transferStatus.currentOwner = "";
                transferStatus.currentOwnerName = "";
                installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eError;
                installerTransferStatus.currentInstaller = "";
                installerTransferStatus.currentInstallerName = "";
                installerTransferStatus.installerEnabled = false;

                try
                {
                    JObject jData = (JObject)(((JObject)(json["data"])).ToObject<JObject>());

                    JObject jOwner = null;
                    try
                    {
                        // A missing or unreadable site_owner is caught and leaves jOwner null,
                        // which later leads to eNoOwner.
                        jOwner = (JObject)(jData.GetValue("site_owner")).ToObject<JObject>();
                    }
                    catch { }

                    if (jOwner != null)
                    {
                        transferStatus.currentOwner = (string)jOwner.GetValue("email");
                        // The name is first and last name joined by a space. Missing parts become
                        // empty, e.g. only last_name "Rossi" gives " Rossi".
                        transferStatus.currentOwnerName = (string)jOwner.GetValue("first_name") + " " + (string)jOwner.GetValue("last_name");
                    }

                    JObject jInstaller = null;
                    try
                    {
                        jInstaller = (JObject)(jData.GetValue("site_installer")).ToObject<JObject>();
                    }
                    catch { }

                    if (jInstaller != null)
                    {
                        installerTransferStatus.currentInstaller = (string)jInstaller.GetValue("email");
                        installerTransferStatus.currentInstallerName = (string)jInstaller.GetValue("first_name") + " " + (string)jInstaller.GetValue("last_name");
                        // Enabled only when the value reads as "1", so a string "1" or a number 1
                        // gives true and anything else, including a missing value, gives false.
                        installerTransferStatus.installerEnabled = (string)jInstaller.GetValue("enabled") == "1" ? true : false;
                        // An installer record with an empty email is treated like no installer: an
                        // installer user claims the role, and everyone else sees a blank
                        // installer.
                        if (installerTransferStatus.currentInstaller == "")
                        {
                            if (mUser.isInstaller())
                            {
                                TransferResult tr = await IAmInstaller(mSiteID);
                                if (tr.IsSuccess())
                                {
                                    installerTransferStatus.currentInstaller = mUser.email;
                                    installerTransferStatus.currentInstallerName = mUser.name + " " + mUser.surname;
                                    installerTransferStatus.installerEnabled = true;
                                    installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIamInstaller;
                                }
                            }
                            else
                            {
                                installerTransferStatus.currentInstaller = "";
                                installerTransferStatus.currentInstallerName = T.getText("STR_NO_INSTALLER_FOUND");
                                installerTransferStatus.installerEnabled = false;
                                installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIsBlank;
                            }
                        }
                        else if (installerTransferStatus.currentInstaller != mUser.email)
                        {
                            installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIamNotInstaller;
                        }
                        else
                        {
                            installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIamInstaller;
                        }
                    }
                    else
                    {
                        if (mUser.isInstaller())
                        {
                            TransferResult tr = await IAmInstaller(mSiteID);
                            if (tr.IsSuccess())
                            {
                                installerTransferStatus.currentInstaller = mUser.email;
                                installerTransferStatus.currentInstallerName = mUser.name + " " + mUser.surname;
                                installerTransferStatus.installerEnabled = true;
                                installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIamInstaller;
                            }
                        }
                        else
                        {
                            installerTransferStatus.currentInstaller = "";
                            installerTransferStatus.currentInstallerName = T.getText("STR_NO_INSTALLER_FOUND");
                            installerTransferStatus.installerEnabled = false;
                            installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eIsBlank;
                        }
                    }

                    // Cleared first so that a site without KXML does not keep the passwords read
                    // for the previous site.
                    mKXMLInstallerPwd = "";
                    mKXMLAdminPwd = "";
                    // The installer KXML must be fetched before the ownership branch below,
                    // because eCanBeTransferred depends on mHasKXML.
                    string result = await GetSiteKXMLData(norvidorUID, true);
                    mHasKXML = result.Length > 0;
                    if (mHasKXML)
                    {
                        // The downloaded text is decrypted with StringCipher.ForkDecrypt and a
                        // fixed key string. A decryption exception lands in the catch below, which
                        // sets eNotReady and eError.
                        string decXml = StringCipher.ForkDecrypt(result, "KXML_CIPHER_KEY_PLACEHOLDER");

                        // The prefix selects the type. Text starting with "<buildingStructure",
                        // the same text after the exact utf-8 XML declaration, or "<sites>" counts
                        // as NorviDor. Anything else, e.g. a declaration without the encoding
                        // attribute, counts as 2VoiceExt.
                        if (decXml.StartsWith("<buildingStructure") || decXml.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><buildingStructure") || decXml.StartsWith("<sites>"))
                        {
                            mSiteType[norvidorUID] = eSiteType.eSiteTypeNorviDor;
                        }
                        else
                        {
                            mSiteType[norvidorUID] = eSiteType.eSiteType2VoiceExt;
                        }

                        // Passwords come from the first site element at any depth. A parse failure
                        // is ignored and leaves both passwords empty without changing the type
                        // chosen above.
                        try
                        {
                            XDocument xdocDev = XDocument.Parse(decXml);
                            XElement xelSite = xdocDev.Descendants("site").FirstOrDefault();
                            if (xelSite != null)
                            {
                                XAttribute xAttrInstaller = xelSite.Attribute("installer_pwd");
                                XAttribute xAttrAdmin = xelSite.Attribute("admin_pwd");
                                if (xAttrInstaller != null)
                                {
                                    mKXMLInstallerPwd = xAttrInstaller.Value;
                                }

                                if (xAttrAdmin != null)
                                {
                                    mKXMLAdminPwd = xAttrAdmin.Value;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                        }
                    }
                    else
                    {
                        // Without installer KXML the site is treated as 2VoiceClassic.
                        mSiteType[norvidorUID] = eSiteType.eSiteType2VoiceClassic;
                    }

                    // No pending ownership transfer. The owner gets eCanBeTransferred when KXML
                    // exists and eNotReady otherwise; any other user gets eNoOwner or
                    // eTransferred.
                    if (((JObject)(jData.GetValue("in_transfer_to"))) == null)
                    {
                        if (mUser != null && mUser.email == transferStatus.currentOwner)
                        {
                            transferStatus.status = TransferStatus.eTransferStatus.eNotReady;
                            if (mHasKXML)
                            {
                                transferStatus.status = TransferStatus.eTransferStatus.eCanBeTransferred;
                            }
                            // When a non-empty name differs from the cloud name, the site is
                            // renamed with its current description. The service result is not
                            // read, and mSiteName still holds the name read above.
                            if (name != string.Empty)
                            {
                                string currName = (string)jData.GetValue("name");
                                if (name != currName)
                                {
                                    JSONSite site = new JSONSite();
                                    site.site_id = (string)jData.GetValue("site_id");
                                    site.name = name;
                                    site.description = (string)jData.GetValue("description");
                                    JSONServerResponse res = await BelbedexCloudApis.ModiFySite(site);
                                }
                            }
                        }
                        else
                        {
                            // eNoOwner when no owner record or an empty owner email was read;
                            // otherwise the site belongs to someone else and reads as
                            // eTransferred.
                            if (mUser != null && (jOwner == null || transferStatus.currentOwner == string.Empty))
                            {
                                transferStatus.status = TransferStatus.eTransferStatus.eNoOwner;
                            }
                            else
                            {
                                transferStatus.status = TransferStatus.eTransferStatus.eTransferred;
                            }
                        }
                    }
                    else
                    {
                        // A transfer is pending. The proposed owner comes from in_transfer_to, and
                        // a name that is blank after trimming, e.g. " " from two missing parts, is
                        // replaced with the STR_NEW_USER text.
                        transferStatus.status = TransferStatus.eTransferStatus.eInTransfer;
                        JObject jTransfer = (JObject)(jData.GetValue("in_transfer_to"));
                        if (jTransfer != null)
                        {
                            transferStatus.proposedOwner = (string)jTransfer.GetValue("email");
                            transferStatus.proposedOwnerName = (string)jTransfer.GetValue("first_name") + " " + (string)jTransfer.GetValue("last_name");
                            if (transferStatus.proposedOwnerName.Trim() == string.Empty)
                            {
                                transferStatus.proposedOwnerName = T.getText("STR_NEW_USER");
                            }
                        }
                    }

                    // A pending installer transfer replaces whatever installer status was chosen
                    // above with eInTransfer and records the target and who started it.
                    JObject jInstallerTransfer  = (JObject)(jData.GetValue("in_installer_transfer_to"));
                    if (jInstallerTransfer != null)
                    {
                        installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eInTransfer;
                        installerTransferStatus.proposedInstaller = (string)jInstallerTransfer.GetValue("email");
                        installerTransferStatus.proposedInstallerName = (string)jInstallerTransfer.GetValue("first_name") + " " + (string)jInstallerTransfer.GetValue("last_name");
                        installerTransferStatus.installerTransferStarter = (string)jInstallerTransfer.GetValue("started_by");
                    }

                }
                catch
                {
                    // Any parse or KXML failure still stores a result: eNotReady with no owner and
                    // eError with no installer.
                    transferStatus.status = TransferStatus.eTransferStatus.eNotReady;
                    transferStatus.currentOwner = "";
                    installerTransferStatus.status = InstallerTransferStatus.eInstallerTransferStatus.eError;
                    installerTransferStatus.currentInstaller = "";
                }
                // Stored under the UID passed in, which may differ from mNorviDorUID when this is
                // called with another UID.
                mTransferStatus[norvidorUID] = transferStatus;
                mInstallerTransferStatus[norvidorUID] = installerTransferStatus;
            }
            catch (Exception ex)
            {
                // A request or read failure leaves the dictionaries untouched. If the failure
                // happens after readResponse, the status of the returned response is overwritten
                // with 500.
                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            }
            semaphore.Release();
            return response;
        }

        /// <summary>
        /// A UID that was never looked up reads as Unknown rather than throwing.
        /// </summary>
        public eSiteType GetSiteType(string norvidorUID)
        {
            if (mSiteType.ContainsKey(norvidorUID) == true)
            {
                return mSiteType[norvidorUID];
            }
            return eSiteType.eSiteTypeUnknown;
        }

        public eSiteType getSiteType()
        {
            return GetSiteType(mNorviDorUID);    
        }

        /// <summary>
        /// A PUT with name, description and norvidor_uid. It does not change any cached state;
        /// GetSiteByNorviDorUID reads the new site id from the returned reply.
        /// </summary>
        public async Task<JSONHttpResponse> CreateNewSite(string name, string description, string norvidorUID)
        {
            var data = new
            {
                name,
                description,
                norvidor_uid = norvidorUID
            };
            string endPoint = "callmeapi/private/create_new_site/";
            StringContent content = new StringContent(JObject.FromObject(data).ToString(), Encoding.UTF8, "application/json");
            return await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PutAsync(endPoint, content));
        }

        /// <summary>
        /// Sends an empty JSON body with the site id only in the path. The id comes from the
        /// caller, not from mSiteID.
        /// </summary>
        public async Task<TransferResult> CancelSiteTransfer(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            // Replaces the "application/json; charset=utf-8" type that the StringContent
            // constructor sets with a bare "application/json".
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/cancel_site_transfer/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        /// <summary>
        /// Gzips the KXML text and posts it as raw bytes, to the installer endpoint or the admin
        /// endpoint depending on isInstaller.
        /// </summary>
        public async Task<TransferResult> SetSiteKXMLData(string kXML, string norvidorUID, bool isInstaller)
        {
            byte[] compressedByteArray;
            string endPoint = isInstaller ? "callmeapi/private/set_site_installer_data/" + norvidorUID : "callmeapi/private/set_site_admin_data/" + norvidorUID;
            using (var compressedStream = new MemoryStream())
            {
                using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                using (var streamWriter = new StreamWriter(gzipStream))
                {
                    // The writer and gzip stream must be disposed before ToArray so that the final
                    // compressed block is flushed. MemoryStream.ToArray still works after the
                    // stream is closed.
                    await streamWriter.WriteAsync(kXML);
                }

                compressedByteArray = compressedStream.ToArray();
            }

            var content = new ByteArrayContent(compressedByteArray);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

            HttpResponseMessage response = await BelbedexHttpClient.Client.PostAsync(endPoint, content);

            // Only the HTTP status is checked and the body is not read. Success marks installer
            // KXML or admin customizations as present, and failure returns the reason phrase as
            // the error.
            if (response.IsSuccessStatusCode)
            {
                if (isInstaller)
                    mHasKXML = true;
                else
                    mHasCustomizations = true;

                return new TransferResult(true, "");
            }

            return new TransferResult(false, response.ReasonPhrase);
        }

        /// <summary>
        /// Returns the decompressed UTF-8 text, or an empty string when the status is not a
        /// success. A body that is not gzip throws InvalidDataException to the caller.
        /// </summary>
        public async Task<string> GetSiteKXMLData(string norvidorUID, bool isInstaller)
        {
            string kXMLData = "";
            string endPoint = isInstaller ? "callmeapi/private/get_site_installer_data/" + norvidorUID : "callmeapi/private/get_site_admin_data/" + norvidorUID;

            HttpResponseMessage response = await BelbedexHttpClient.Client.GetAsync(endPoint);
            if (response.IsSuccessStatusCode)
            {
                // The lambda is awaited immediately, so it only groups the decompression steps.
                var resultHandler = new Func<Task<string>>(async () =>
                {
                    byte[] compressedByteArray = await response.Content.ReadAsByteArrayAsync();

                    using (var compressedStream = new MemoryStream(compressedByteArray))
                    using (var decompressedStream = new MemoryStream())
                    {
                        using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                        {
                            await gzipStream.CopyToAsync(decompressedStream);
                        }

                        byte[] decompressedByteArray = decompressedStream.ToArray();
                        // Decoded as UTF-8, the same encoding the StreamWriter in SetSiteKXMLData
                        // writes by default.
                        string decompressedString = Encoding.UTF8.GetString(decompressedByteArray);
                        return decompressedString;
                    }
                });

                string result = await resultHandler();
                kXMLData = result;
            }

            // The matching flag follows the result, so a failed request or an empty payload also
            // clears it.
            if (isInstaller)
            {
                mHasKXML = kXMLData != string.Empty; 
            }
            else
            {
                mHasCustomizations = kXMLData != string.Empty;
            }

            return kXMLData;
        }

        /// <summary>
        /// Needs a site id from a prior lookup. transfer_ownership is sent as "1" or "0", and
        /// site_config_blobs is added only for a non-empty list.
        /// </summary>
        public async Task<TransferResult> TransferInstaller(string targetInstaller, bool transferOwnership, List<string> projectBlobs = null)
        {
            if (this.mSiteID < 0)
                return new TransferResult(false, T.getText("STR_SITE_DOES_NOT_EXIST"));
            var data = new JObject();

            data["site_id"] = this.mSiteID;
            data["new_installer_email"] = targetInstaller;
            data["transfer_ownership"] = transferOwnership ? "1" : "0";
            if (projectBlobs != null && projectBlobs.Count > 0)
            {
                data["site_config_blobs"] = new JArray(projectBlobs.ToArray());
            }
            string endPoint = "callmeapi/private/transfer_installer/";
            StringContent content = new StringContent(new JObject(data).ToString(), Encoding.UTF8, "application/json");
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endPoint, content))).getDataAsObject<JObject>());

            return transferResult;
        }

        /// <summary>
        /// This method and the ones below each post an empty JSON body to an endpoint with the site
        /// id in its path and parse the reply with TransferResult.
        /// </summary>
        public async Task<TransferResult> CancelMakeMeInstaller(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/make_me_installer_cancel/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        public async Task<TransferResult> CancelInstallerTransfer(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/cancel_transfer_installer/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        public async Task<TransferResult> AllowInstallerAccess(int siteID, bool enabled)
        {
            var data = new
            {
                enabled = enabled ? "1" : "0"
            };

            StringContent content = new StringContent(JObject.FromObject(data).ToString(), Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/allow_installer_access/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        /// <summary>
        /// GetSiteByNorviDorUID calls this to let an installer user claim a site that has no
        /// installer.
        /// </summary>
        public async Task<TransferResult> IAmInstaller(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/i_am_installer/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        public async Task<TransferResult> IAmNotInstaller(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/i_am_not_installer/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        public async Task<TransferResult> MakeMeInstaller(int siteID)
        {
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            string endpoint = String.Format("callmeapi/private/make_me_installer/{0}", siteID);
            TransferResult transferResult = new TransferResult((await JSONHttpResponse.readResponse(await BelbedexHttpClient.Client.PostAsync(endpoint, content))).getDataAsObject<JObject>());
            return transferResult;
        }

        /// <summary>
        /// Uses the dictionary indexer directly, so a UID without a stored lookup throws
        /// KeyNotFoundException, unlike GetSiteTransferInfo.
        /// </summary>
        public TransferStatus CanSiteBetransferred(string norvidorUID)
        {
            return mTransferStatus[norvidorUID];
        }

        public TransferStatus CanSiteBetransferred()
        {
            return mTransferStatus[mNorviDorUID];
        }

        /// <summary>
        /// True only when the status is eIamInstaller or eInTransfer, this user is the current
        /// installer, and installer access is enabled. For example, eInTransfer with the user's
        /// email and enabled true gives true. A missing entry or a null user throws inside the try,
        /// and the catch returns true.
        /// </summary>
        public bool CanInstallerMakeChanges(string norvidorUID)
        {
            bool installerCanChange = false;

            try
            {
                InstallerTransferStatus ts = mInstallerTransferStatus[norvidorUID];
                if (ts.status == InstallerTransferStatus.eInstallerTransferStatus.eIamInstaller || ts.status == InstallerTransferStatus.eInstallerTransferStatus.eInTransfer)
                {
                    if (ts.currentInstaller == mUser.email && ts.installerEnabled)
                    {
                        installerCanChange = true;
                    }
                }
            }
            catch
            {
                installerCanChange = true;
            }

            return installerCanChange;
        }

        /// <summary>
        /// A UID without a stored lookup gives a fresh default of eNotReady with an unknown
        /// proposed owner, and the unknown UID is logged.
        /// </summary>
        public TransferStatus GetSiteTransferInfo(string norvidorUID)
        {
            TransferStatus ts = new TransferStatus();
            try
            {
                ts = mTransferStatus[norvidorUID];
            }
            catch (Exception e)
            {
                handleInstallerTransferStatusError(norvidorUID);
            }
            return ts;
        }

        /// <summary>
        /// Same fallback as GetSiteTransferInfo, but for installer state: blank status and not
        /// enabled.
        /// </summary>
        public InstallerTransferStatus CanInstallerMakeChangesEx(string norvidorUID)
        {
            InstallerTransferStatus ts = new InstallerTransferStatus();
            try
            {
                ts = mInstallerTransferStatus[norvidorUID];
            }
            catch (Exception e)
            {
                handleInstallerTransferStatusError(norvidorUID);
            }
            return ts;
        }

        public bool CanInstallerMakeChanges()
        {
            return CanInstallerMakeChanges(mNorviDorUID);
        }

        public InstallerTransferStatus CanInstallerMakeChangesEx()
        {
            return CanInstallerMakeChangesEx(mNorviDorUID);
        }

        public TransferStatus GetSiteTransferInfo()
        {
            return GetSiteTransferInfo(mNorviDorUID);
        }

        /// <summary>
        /// The known UIDs come from the installer dictionary and are appended without separators,
        /// e.g. "A1" and "B2" appear as "A1B2".
        /// </summary>
        public void handleInstallerTransferStatusError(string norvidorUID)
        {
            string error = "THIS SHOULD NEVER HAPPEN. InstallerTransferStatus ERROR, norvidor UID '" + norvidorUID + "' is unknown. Known norvidor uids: ";
            foreach (string uid in mInstallerTransferStatus.Keys)
            {
                error += uid;
            }
            Logger.log(error);
        }

        /// <summary>
        /// This form factory and the ones below use the current UID, user and site id as they
        /// stand, so a site id of -1 is passed through unchanged when no site is known.
        /// </summary>
        public FormShareSite ShowSharingForm()
        {
            return new FormShareSite(TransferLib.egetFormType.eShareSite, mUser.username, mNorviDorUID);
        }

        public FormShareSite ShowTransferForm()
        {
            return new FormShareSite(TransferLib.egetFormType.eTransferSite, mUser.username, mNorviDorUID);
        }

        public FormCancelShareSite ShowCancelSharingForm()
        {
            return new FormCancelShareSite(mNorviDorUID, mSiteID);
        }

        public FormCancelRequestInstallerStatus ShowCancelInstallerRequestForm()
        {
            return new FormCancelRequestInstallerStatus(mNorviDorUID, mSiteID);
        }

        /// <summary>
        /// Reads both dictionaries with the indexer, so a lookup must have stored entries for the
        /// current UID or this throws KeyNotFoundException.
        /// </summary>
        public FormTransferInstaller ShowTransferInstallerForm(List<string> blobNames = null)
        {
            bool installerHasSite = mInstallerTransferStatus[mNorviDorUID].currentInstaller == mUser.email;
            bool ownerHasSite = mTransferStatus[mNorviDorUID].currentOwner == mUser.email;

            return new FormTransferInstaller(mUser.username, mNorviDorUID, installerHasSite, ownerHasSite, blobNames);
        }

        public FormRequestInstallerStatus ShowRequestInstallerStatusForm()
        {
            return new FormRequestInstallerStatus(mSiteID, mNorviDorUID);
        }

        public FormCancelTransferInstaller ShowCancelInstallerTransferForm()
        {
            return new FormCancelTransferInstaller(mNorviDorUID, mSiteID);
        }

        public void setUser(JSONAdministrator user)
        {
            if (user != null)
                mUser = user;
        }

        public JSONAdministrator getUser()
        {
            return mUser;
        }

        /// <summary>
        /// Switches the current UID. An empty id returns a NotFound response without a lookup. An
        /// empty site name defaults to the STR_SITE text, and the lookup runs on the shared
        /// instance returned by getInstance.
        /// </summary>
        public async Task<JSONHttpResponse> SetNorviDorUID(string id, string siteName, JSONAdministrator user = null)
        {
            mNorviDorUID = id;
            JSONHttpResponse response = new JSONHttpResponse();
            response.StatusCode = System.Net.HttpStatusCode.NotFound;
            if (mNorviDorUID != string.Empty)
            {
                if (siteName == string.Empty)
                {
                    siteName = T.getText("STR_SITE");
                }

                if (user != null)
                {
                    setUser(user);
                }
                response = await getInstance().GetSiteByNorviDorUID(mNorviDorUID, siteName);
            }
            return response;
        }

        /// <summary>
        /// Returns the live KXML with a removedChannels element appended to its root, holding cloud
        /// channels whose channel_number is absent on the live side. For example, live channels 1
        /// and 2 with cloud channels 2 and 3 add channel 3 marked removed="1". An empty cloud text
        /// returns the live text unchanged.
        /// </summary>
        public String MergeKXML(string kXMLFromLiveSite, string kXMLFromCloud)
        {
            string resultKXML = kXMLFromLiveSite;
            if (kXMLFromCloud != string.Empty)
            {
                XDocument xdocDev = XDocument.Parse(kXMLFromLiveSite);
                XDocument xdocCloud = XDocument.Parse(kXMLFromCloud);

                // Get the lists of channels
                List<XElement> devChannels = xdocDev.Descendants("channel").ToList();
                List<XElement> cloudChannels = xdocCloud.Descendants("channel").ToList();

                // Create the "<removedChannels>" element
                XElement removedChannelsElement = new XElement("removedChannels");

                // Add the new element to the root element
                xdocDev.Root.Add(removedChannelsElement);

                foreach (XElement cloudChannel in cloudChannels)
                {
                    // Every channel in both documents needs a channel_number attribute; a missing
                    // one throws NullReferenceException out of this method.
                    XElement deviceChannel = devChannels.FirstOrDefault(c => c.Attribute("channel_number").Value == cloudChannel.Attribute("channel_number").Value);
                    if (deviceChannel == null)
                    {
                        //if cloud channel does not exist in device, mark it as 'removed'. Add the cloud channel under "<removedChannels>"
                        if (cloudChannel.Attribute("removed") == null)
                        {
                            cloudChannel.Add(new XAttribute("removed", "1"));
                        }
                        // The cloud channel already has a parent, so XElement.Add puts a copy
                        // under removedChannels.
                        removedChannelsElement.Add(cloudChannel);
                    }
                }

                // Get the lists of channels
                devChannels = xdocDev.Descendants("site").First().Descendants("channel").ToList();
                foreach ( XElement x in devChannels )
                {
                    try
                    {
                        // A channel without the attribute throws NullReferenceException here,
                        // which the empty catch absorbs.
                        x.Attribute("removed").Remove();
                    }
                    catch
                    {

                    }
                }

                resultKXML = xdocDev.ToString();
            }

            return resultKXML;
        }

        /// <summary>
        /// Runs the full lookup again with no name or description, so no rename happens. A site
        /// unknown to the service is created with empty fields. Without a current UID it returns
        /// null.
        /// </summary>
        public async Task<JSONHttpResponse> ReloadTransferStatus()
        {
            if (mNorviDorUID != string.Empty)
            {
                return (await (GetSiteByNorviDorUID(mNorviDorUID, "", "")));
            }
            return null;
        }

        public int GetSiteID()
        {
            return mSiteID;
        }

        public string GetSiteName()
        {
            return mSiteName;
        }

        /// <summary>
        /// Returns the cloud site name only when the site has a last_change_to_installer_data
        /// record with a non-empty edited_on. It also returns an empty string when no instance
        /// exists, when the site is unknown, or when parsing fails.
        /// </summary>
        public async Task<string> checkSiteDeployed(string norvidorUID)
        {
            string siteName = "";
            if (getInstance() != null)
            {
                HttpResponseMessage hm = await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_by_norvidor_uid/" + norvidorUID);
                JObject json = (await JSONHttpResponse.readResponse(hm)).getDataAsObject<JObject>();
                if (json != null && (string)json["result_code"] != "UnknownSiteId")
                {
                    try
                    {
                        JObject jData = (JObject)(((JObject)(json["data"])).ToObject<JObject>());
                        JObject jInstallerData = (JObject)(jData.GetValue("last_change_to_installer_data")).ToObject<JObject>();
                        if (jInstallerData != null && ((JValue)(jInstallerData.GetValue("edited_on"))).ToString() != String.Empty)
                        {
                            siteName = (string)(jData.GetValue("name"));
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return siteName;
        }

        /// <summary>
        /// Blocks the calling thread on each asynchronous call. It looks the site up and deletes it
        /// using the site's id, name and description, and returns the delete result. A failed first
        /// request throws, because it is outside the try.
        /// </summary>
        public bool DeleteMessySite(string norvidorUID)
        {
            bool success = false;

            HttpResponseMessage hm = BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_by_norvidor_uid/" + norvidorUID).GetAwaiter().GetResult();
            JObject json = JSONHttpResponse.readResponse(hm).GetAwaiter().GetResult().getDataAsObject<JObject>();
            if (json != null && (string)json["result_code"] != "UnknownSiteId")
            {
                try
                {
                    JObject jData = (JObject)(((JObject)(json["data"])).ToObject<JObject>());
                    JSONSite site = new JSONSite();
                    site.site_id = ((int)(jData.GetValue("site_id"))).ToString();
                    site.name = (string)(jData.GetValue("name"));
                    site.description = (string)(jData.GetValue("description"));
                    JSONServerResponse res = BelbedexCloudApis.DeleteSite(site).GetAwaiter().GetResult();
                    success = res.isSuccess();
                }
                catch (Exception ex)
                {
                }
            }
            return success;
        }


        /// <summary>
        /// Queries a public endpoint and returns true only when the reply's success member is
        /// false. A null reply or a true success gives false.
        /// </summary>
        public static async Task<bool> CheckGenuineVillaKit(string norvidorUID)
        {
            JSONHttpResponse response = new JSONHttpResponse();
            response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            HttpResponseMessage hm = await BelbedexHttpClient.Client.GetAsync("callmeapi/public/check_managed_system/" + norvidorUID);

            JObject json = (await JSONHttpResponse.readResponse(hm)).getDataAsObject<JObject>();

            Logger.log("BelbedexCloudShare::CheckGenuineVillaKit response: " + (json != null ? json.ToString() : "NULL"));

            if (json != null && (bool)json["success"] == false)
            {
                return true;
            }

            return false;
        }
    }
}
