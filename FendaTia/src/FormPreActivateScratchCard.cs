/*
 * Lets an administrator pre-activate a scratch card by its serial number. Typing in the serial
 * field enables the button once the text is long enough. A click runs a EULA check in a wait
 * window and, if statements are pending, shows FormEula and sends the acceptances. Only then does
 * it run the pre-activation request and map its outcome to a message. Workers get their inputs as
 * a List<object> in e.Arguments and hand back their outcome through e.Result; eulaAccepted is set
 * by ShowEULAForm and read by the click handler right after.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;
using FendaTia.JSONElements;
using ZalneTro;
using USharpShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendaTia.BelbedexHttp;

namespace FendaTia
{
    public partial class FormPreActivateScratchCard : LocalizableForm
    {
        private Dictionary<string, Dictionary<string, List<JSONTechnicalContact>>> mTechnicalContacts;

        /// <summary>
        /// Both the text-changed handler and the click handler compare with a strict greater-than,
        /// so a serial needs at least 9 characters before anything is sent.
        /// </summary>
        private const int MIN_SERIALNO_LENGTH = 8;
        /// <summary>
        /// Applied to the serial box's MaxLength in applyLocalization.
        /// </summary>
        private const int MAX_SERIALNO_LENGTH = 16;

        /// <summary>
        /// Outcome that EulaApprovalWorker stores in e.Result and the click handler casts back.
        /// </summary>
        private enum eEULAApprovalResult
        {
            eApprovalSuccess,
            eApprovalFailed
        }
        /// <summary>
        /// The first four values mirror server RESULT strings; eError covers a failed request, a
        /// mismatched serial and any unrecognised RESULT.
        /// </summary>
        private enum ePreActivationResult
        {
            ePreactivated,
            eAlreadyPreactivated,
            eNotSold,
            eUnknown,
            eError
        }
        FendaTia.JSONElements.JSONAdministrator mUser = null;
        /// <summary>
        /// Holds a value only after ShowEULAForm has run; the click handler reads it immediately
        /// after that call.
        /// </summary>
        bool eulaAccepted = false;

        public FormPreActivateScratchCard(JSONAdministrator user, bool showIconOnTitleBar = true, Icon customIcon = null) : base(showIconOnTitleBar, customIcon, true, null)
        {
            InitializeComponent();
            this.mUser = user;
            // A form closed without any other result reports Abort to whoever opened it.
            DialogResult = DialogResult.Abort;
        }

        private void FormPreActivateScratchCard_Load(object sender, EventArgs e)
        {
            applyLocalization();
        }

        private void applyLocalization()
        {
            lblTitle.Text = T.getText("STR_SCRATCH_CARD_PRE_ACTIVATION_TITLE").ToUpper();
            lblIntro.Text = T.getText("STR_SCRATCH_CARD_PRE_ACTIVATION_INFO");
            lblSerialNo.Text = T.getText("STR_CARD_SERIAL_NUMBER");
            btnPreActivate.Text = T.getText("STR_PRE_ACTIVATE_NOW").ToUpper();
            // Keeps the button off until txtSerialNumber_TextChanged sees a long enough serial.
            btnPreActivate.Enabled = false;
            txtSerialNumber.MaxLength = MAX_SERIALNO_LENGTH;
            this.HideTitlebarIcon(this, true);
        }

        /// <summary>
        /// The exception itself is not inspected, so any failure in the click flow shows the same
        /// generic server error.
        /// </summary>
        private void manageHttpException(Exception ex)
        {
            ZalneTro.FFMessageBox.Show(this, T.getText("STR_SERVER_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows FormEula modally and returns the statements the user applied. eulaAccepted ends
        /// true only when that list is non-empty and the dialog did not close with Abort or Cancel.
        /// </summary>
        public List<JSONEULAApprovalStatus> ShowEULAForm(string serialNo, List<JSONEULAStatement> ListOfStm, FendaTia.JSONElements.JSONAdministrator mUser, IWin32Window parent)
        {
            List<JSONEULAApprovalStatus> result = null;
            DialogResult fdlResult = DialogResult.OK;
            FormEula formEula = new FormEula(ListOfStm, mUser.language, serialNo);
            fdlResult = formEula.ShowDialog(this);
            result = formEula.StmAppliedList;
            eulaAccepted = result.Count > 0;
            // The applied list is read before the dialog is disposed.
            formEula.Dispose();
            if (DialogResult.Abort == fdlResult || DialogResult.Cancel == fdlResult)
            {
                eulaAccepted = false;
            }
            return result;
        }

        /// <summary>
        /// Argument 0 is the serial; the list of pending EULA statements goes into e.Result, and an
        /// empty list means nothing needs approval.
        /// </summary>
        private void EulaCheckWorker(object sender, WaitWindowEventArgs e)
        {
            // too fast for the user
            var serial = (string)((List<object>)e.Arguments)[0];
            System.Threading.Thread.Sleep(1000);
            List<JSONEULAStatement> listStm = new List<JSONEULAStatement>();
            // The out parameter replaces the empty list created on the previous line.
            FormEula.checkForEulaUpdates(serial, out listStm);
            e.Result = listStm;                
        }

        private void PreCheckWorker(object sender, WaitWindowEventArgs e)
        {
                // too fast for the user
                var serial = (string)((List<object>)e.Arguments)[0];
                System.Threading.Thread.Sleep(1000);
                e.Result = BelbedexCloudLicense.DoBundleCheck(serial).GetAwaiter().GetResult();
           
        }

        /// <summary>
        /// Arguments are the serial and the approval list; the outcome stays eApprovalFailed unless
        /// the server reports success.
        /// </summary>
        private void EulaApprovalWorker(object sender, WaitWindowEventArgs e)
        {
            // Default to the generic failure branch.
            e.Result = eEULAApprovalResult.eApprovalFailed;
            var serialNo = (string)((List<object>)e.Arguments)[0];
            var listStm = (List<JSONEULAApprovalStatus>)((List<object>)e.Arguments)[1];
            // too fast for the user
            System.Threading.Thread.Sleep(1000);
            var response = BelbedexCloudLicense.UpdateEULA(serialNo, listStm).GetAwaiter().GetResult();
            if (response.isSuccess())
                e.Result = eEULAApprovalResult.eApprovalSuccess;
        }
        /// <summary>
        /// On success the response data is parsed as a JSON array, and only its first object is
        /// examined. For example, [{"SERIAL_NUMBER": serial, "RESULT": "NOT-SOLD"}] yields
        /// eNotSold.
        /// </summary>
        private void PreActivationWorker(object sender, WaitWindowEventArgs e)
        {
            JSONHttpResponse response = new JSONHttpResponse();
            var serial = (string)((List<object>)e.Arguments)[0];
            response = BelbedexCloudLicense.PreActivateScratchCard(serial).GetAwaiter().GetResult();
            // Set before parsing so that a mismatched serial or an unrecognised RESULT string
            // leaves the outcome at eError.
            e.Result = ePreActivationResult.eError;
            if (response.isSuccess())
            {
                JArray jArray = JArray.Parse(response.getDataAsString());
                foreach (JObject jObject in jArray)
                {
                    // A first entry for a different serial stops the loop with the result still
                    // eError.
                    if ((string)jObject["SERIAL_NUMBER"] != serial)
                        break;
                    if ((string)jObject["RESULT"] == "PREACTIVATED")
                        e.Result = ePreActivationResult.ePreactivated;
                    else if ((string)jObject["RESULT"] == "ALREADY-PREACTIVATED")
                        e.Result = ePreActivationResult.eAlreadyPreactivated;
                    else if ((string)jObject["RESULT"] == "NOT-SOLD")
                        e.Result = ePreActivationResult.eNotSold;
                    else if ((string)jObject["RESULT"] == "UNKNOWN")
                        e.Result = ePreActivationResult.eUnknown;
                    // Only the first entry counts, whether or not its RESULT was recognised.
                    break;
                }

            }
            else
                e.Result = ePreActivationResult.eError;
        }

        private void txtSerialNumber_TextChanged(object sender, EventArgs e)
        {
            // With a strict greater-than, 8 characters keep the button disabled and 9 enable it.
            btnPreActivate.Enabled = txtSerialNumber.Text.Length > MIN_SERIALNO_LENGTH ? true : false;
        }

        private void btnPreActivate_Click_1(object sender, EventArgs e)
        {
            using (new CenterWinDialog(this))
            {
                // Repeats the enabling threshold, so a click with a short serial does nothing.
                if (txtSerialNumber.Text.Length > MIN_SERIALNO_LENGTH)
                {
                    // serialArgs is passed to both the EULA check and the pre-activation worker.
                    // replacements fills message placeholders with the serial, and arr fills them
                    // with the administrator's email.
                    object[] serialArgs = new object[] { txtSerialNumber.Text };
                    var replacements = new[] { txtSerialNumber.Text };
                    string[] arr = new string[] { mUser.email };
                    // Starts true so that, with no pending statements, pre-activation proceeds
                    // directly. It turns false once statements exist and becomes true again only
                    // on a successful approval.
                    bool approveOk = true;
                    try
                    {
                        // The cast takes the statement list that EulaCheckWorker stored in
                        // e.Result.
                        var tc = (List<JSONEULAStatement>)ZalneTro.WaitWindow.Show(EulaCheckWorker, T.getText("STR_EULA_CHECKING"), true, serialArgs);
                        if (tc.Count > 0)
                        {
                            approveOk = false;
                            List<JSONEULAApprovalStatus> listStmApplied = ShowEULAForm(txtSerialNumber.Text, tc, mUser, this);
                            if (eulaAccepted)
                            {
                                // Entries without a username are given the current administrator's
                                // username before they are sent.
                                foreach(var _stmApplied in listStmApplied)
                                {
                                    if (_stmApplied.USERNAME == null ||
                                        string.Empty == _stmApplied.USERNAME)
                                    {
                                        _stmApplied.USERNAME = mUser.username;
                                    }
                                }
                                // send EULA acceptances to the server
                                object[] args = new object[] { txtSerialNumber.Text, listStmApplied };
                                if (((eEULAApprovalResult)ZalneTro.WaitWindow.Show(EulaApprovalWorker, T.getText("STR_CONNECTING"), true, args)) == eEULAApprovalResult.eApprovalSuccess)
                                    approveOk = true;
                                else
                                {
                                    // EULA approval failed
                                    ZalneTro.FFMessageBox.Show(this, T.getText("STR_ERROR_EULA_APPROVAL_FAILED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_ERROR_EULA_REJECTED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                        }
                        // Skipped after a rejected or failed EULA approval, so no pre-activation
                        // request is made then.
                        if (approveOk)
                        {
                            // Any outcome the chain below does not match produces no message at
                            // all.
                            ePreActivationResult doPreActivation = (ePreActivationResult)ZalneTro.WaitWindow.Show(PreActivationWorker, T.getText("STR_CONNECTING"), true, serialArgs);
                            if(doPreActivation == ePreActivationResult.eError)
                            {
                                // important only that it is not success, avoid informations to the user
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_SERIALNO_FAILED", arr), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else if (doPreActivation == ePreActivationResult.eAlreadyPreactivated)
                            {
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_CARD_ALREADY_PREACTIVATED", replacements), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else if (doPreActivation == ePreActivationResult.eNotSold)
                            {
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_CARD_NOT_SOLD", replacements), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else if (doPreActivation == ePreActivationResult.ePreactivated)
                            {
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_CARD_PREACTIVATED", replacements), T.getText("STR_SUCCESS"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else if (doPreActivation == ePreActivationResult.eUnknown)
                            {
                                ZalneTro.FFMessageBox.Show(this, T.getText("STR_CARD_UNKNOWN"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from any wait-window worker, from JSON parsing or from the
                        // casts all end here.
                        manageHttpException(ex);
                    }
                }
            }
        }
    }
}
