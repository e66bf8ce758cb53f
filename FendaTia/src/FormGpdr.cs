/*
 * Fetches the cloud's GDPR statements merged with the user's answers, decides whether the user
 * must answer again, and shows a consent dialog. checkForGpdrUpdates runs the request inside a
 * wait window, and needsApproval scans the returned dictionaries. The caller passes stms to the
 * constructor. Load ticks boxes from earlier answers and keeps mChecks parallel to mStms.
 * StmAppliedList reads the boxes on demand. addStatement, shared with FormEula, lays out one
 * statement's check box, text and optional link.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using USharpShared;
using ZalneTro;

namespace FendaTia
{
    /// <summary>
    /// Consent dialog for the cloud's GDPR statements: one check box per statement (title, text and
    /// link in the user's language, English otherwise). OK and Cancel both leave the answers in
    /// StmAppliedList ("1" ticked, "-1" not); Abort is the "change language" link.
    /// </summary>
    public class FormGpdr : LocalizableForm
    {
        /// <summary>
        /// Each dictionary is one statement keyed by names such as STM_ID, Mandatory, is_applyed
        /// and localized "_XX" entries; mChecks[i] is the box for mStms[i].
        /// </summary>
        private List<Dictionary<string, string>> mStms;
        private List<CheckBox> mChecks = new List<CheckBox>();
        private string mLang;
        private bool mAllowLanguageChange;

        private Label lblTitle;
        private FlowLayoutPanel panelStms;
        private Panel panelButtons;
        private StyledButton1 btnOk;
        private StyledButton1 btnCancel;
        private LinkLabel linkChangeLanguage;

        public FormGpdr(List<Dictionary<string, string>> stms, string language, bool allowLanguageChange) : base(true, null, true, null)
        {
            mStms = stms ?? new List<Dictionary<string, string>>();
            // Same two-letter normalization as FormEula: "de-AT" gives "DE", null gives "EN".
            mLang = (language != null && language.Length >= 2) ? language.Substring(0, 2).ToUpper() : "EN";
            mAllowLanguageChange = allowLanguageChange;
            InitializeComponent();
            // Closing by the title bar therefore counts as Cancel, like the decline button.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The answer to every statement as shown now.
        /// </summary>
        public List<StmApplied> StmAppliedList
        {
            get
            {
                // Built anew on each read from the current boxes; it indexes mChecks by
                // mStms.Count, so it needs Load to have run. An unticked box gives "-1" even for a
                // statement never answered before.
                List<StmApplied> list = new List<StmApplied>();
                for (int i = 0; i < mStms.Count; i++)
                {
                    list.Add(new StmApplied()
                    {
                        STM_ID = mStms[i]["STM_ID"],
                        is_applyed = mChecks[i].Checked ? "1" : "-1",
                        Mandatory = value(mStms[i], "Mandatory")
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Reads the published statements merged with the user's answers. True when one of them
        /// was never answered or a mandatory one is not accepted; the whole list comes back in
        /// stms. A failed request is shown to the owner and gives false.
        /// </summary>
        public static bool checkForGpdrUpdates(out List<Dictionary<string, string>> stms, IWin32Window owner)
        {
            stms = null;
            // The request runs as the wait window's worker and its Result is cast back; a null or
            // non-200 response shows an error to owner and returns false with stms null.
            JSONHttpResponse response = (JSONHttpResponse)WaitWindow.Show((s, e) => e.Result = BelbedexCloudGpdr.getuserGpdrStatus().GetAwaiter().GetResult(), T.getText("STR_CONNECTING"), true);
            if (response == null || HttpStatusCode.OK != response.StatusCode)
            {
                FFMessageBox.Show(owner, T.getText("STR_ERROR_API_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A null payload becomes an empty list, which needsApproval reports as nothing to
            // approve.
            stms = response.getDataAsObject<List<Dictionary<string, string>>>() ?? new List<Dictionary<string, string>>();
            return needsApproval(stms);
        }

        /// <summary>
        /// True at the first statement whose answer is missing or "0", or that is mandatory ("1")
        /// without being accepted. Example: Mandatory "1" with is_applyed "-1" gives true;
        /// Mandatory "0" with "-1" gives false, so an optional refusal stands.
        /// </summary>
        internal static bool needsApproval(List<Dictionary<string, string>> stms)
        {
            foreach (Dictionary<string, string> stm in stms)
            {
                string applied = value(stm, "is_applyed");
                if (applied == null || applied == "0" || (value(stm, "Mandatory") == "1" && applied != "1"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A missing key yields null instead of an exception, so callers can treat absence as no
        /// answer.
        /// </summary>
        private static string value(Dictionary<string, string> stm, string key)
        {
            string v;
            return stm.TryGetValue(key, out v) ? v : null;
        }

        private string localized(Dictionary<string, string> stm, string key)
        {
            string v = value(stm, key + "_" + mLang);
            // Falls back to the "_EN" entry when the language entry is missing or empty; returns
            // null when neither exists.
            return string.IsNullOrEmpty(v) ? value(stm, key + "_EN") : v;
        }

        private void FormGpdr_Load(object sender, EventArgs e)
        {
            lblTitle.Text = T.getText("STR_UPDATE_GPDR");
            btnOk.Text = T.getText("STR_ACCEPT").ToUpper();
            btnCancel.Text = T.getText("STR_DECLINE").ToUpper();
            linkChangeLanguage.Text = T.getText("STR_CHANGE_LANGUAGE");
            linkChangeLanguage.Visible = mAllowLanguageChange;

            foreach (Dictionary<string, string> stm in mStms)
            {
                // STM_ID is read with the indexer as the title fallback.
                string title = localized(stm, "STM_TITLE") ?? stm["STM_ID"];
                CheckBox cb = addStatement(panelStms, title + (value(stm, "Mandatory") == "1" ? " *" : ""), localized(stm, "STM_CONTENT"), localized(stm, "STM_URL"));
                // Only an earlier "1" answer pre-ticks the box; every other answer leaves it
                // unticked.
                cb.Checked = value(stm, "is_applyed") == "1";
                mChecks.Add(cb);
            }
            HideTitlebarIcon(this, true);
        }

        /// <summary>
        /// Adds one statement to the panel: its check box (the title), its text and, when it has one,
        /// its link; the check box is returned unticked. FormEula shows its statements the same way.
        /// </summary>
        internal static CheckBox addStatement(FlowLayoutPanel panel, string title, string content, string url)
        {
            CheckBox cb = new CheckBox() { Text = title, AutoSize = true, Font = new Font("Dosis", 12F, FontStyle.Bold) };
            panel.Controls.Add(cb);
            // MaximumSize with width 500 and height 0 makes the auto-sized label wrap at 500
            // pixels and grow downwards.
            panel.Controls.Add(new Label() { Text = content ?? "", AutoSize = true, MaximumSize = new Size(500, 0) });
            if (!string.IsNullOrEmpty(url))
            {
                LinkLabel link = new LinkLabel() { Text = url, AutoSize = true };
                // The lambda captures this statement's url, so each link opens its own address.
                link.LinkClicked += (s, a) => SharedGlobal.GoToSite(url);
                panel.Controls.Add(link);
            }
            return cb;
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.panelStms = new FlowLayoutPanel();
            this.panelButtons = new Panel();
            this.btnOk = new StyledButton1();
            this.btnCancel = new StyledButton1();
            this.linkChangeLanguage = new LinkLabel();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // lblTitle
            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Font = new Font("Dosis", 14.25F, FontStyle.Bold);
            this.lblTitle.Height = 60;
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // panelStms
            this.panelStms.Dock = DockStyle.Fill;
            this.panelStms.AutoScroll = true;
            this.panelStms.FlowDirection = FlowDirection.TopDown;
            this.panelStms.WrapContents = false;
            this.panelStms.Padding = new Padding(10);
            // linkChangeLanguage
            this.linkChangeLanguage.Location = new Point(12, 20);
            this.linkChangeLanguage.AutoSize = true;
            this.linkChangeLanguage.LinkClicked += (s, a) => { DialogResult = DialogResult.Abort; Close(); };
            // btnOk
            this.btnOk.Location = new Point(250, 10);
            this.btnOk.Size = new Size(140, 45);
            this.btnOk.DialogResult = DialogResult.OK;
            // btnCancel
            this.btnCancel.Location = new Point(400, 10);
            this.btnCancel.Size = new Size(140, 45);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // panelButtons
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Height = 65;
            this.panelButtons.Controls.Add(this.linkChangeLanguage);
            this.panelButtons.Controls.Add(this.btnOk);
            this.panelButtons.Controls.Add(this.btnCancel);
            // FormGpdr
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(560, 520);
            this.Controls.Add(this.panelStms);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGpdr";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.FormGpdr_Load);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
