/*
 * Shows the licence statements for one card serial and records an accept or refuse answer for
 * each. checkForEulaUpdates fetches the published statements and the user's approvals.
 * pendingStatements keeps only the statements not yet applied, and the caller hands them to the
 * constructor. On Load each statement becomes a check box through FormGpdr.addStatement. mChecks
 * is filled in the same order as mStms, so index i always pairs a statement with its box.
 * updateAccept gates Accept on the mandatory ticks, and the Accept click turns every box into an
 * approval record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
using USharpShared;
using ZalneTro;

namespace FendaTia
{
    /// <summary>
    /// Licence-agreement dialog for one card serial: one check box per statement (title, text and
    /// link in the user's language, English otherwise). Accept is enabled once every mandatory
    /// statement is ticked and fills StmAppliedList; Decline leaves it empty.
    /// </summary>
    public class FormEula : LocalizableForm
    {
        /// <summary>
        /// Parallel to mChecks by index; mChecks stays empty until Load runs.
        /// </summary>
        private List<JSONEULAStatement> mStms;
        private List<CheckBox> mChecks = new List<CheckBox>();
        private string mLang;
        private string mSerialNo;

        public List<JSONEULAApprovalStatus> StmAppliedList { get; private set; } = new List<JSONEULAApprovalStatus>();

        private Label lblTitle;
        private FlowLayoutPanel panelStms;
        private Panel panelButtons;
        private StyledButton1 btnAccept;
        private StyledButton1 btnDecline;

        public FormEula(List<JSONEULAStatement> stms, string language, string serialNo) : base(true, null, true, null)
        {
            mStms = stms ?? new List<JSONEULAStatement>();
            // Keeps the first two letters in upper case as the suffix for localized keys, e.g.
            // "fr-FR" gives "FR"; null or a one-letter value gives "EN".
            mLang = (language != null && language.Length >= 2) ? language.Substring(0, 2).ToUpper() : "EN";
            mSerialNo = serialNo;
            InitializeComponent();
            // Only the Accept click sets OK, so Decline and the title-bar close both keep Cancel
            // and leave StmAppliedList empty.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Reads the statements published for the serial and the user's answers to them; the
        /// statements not yet accepted come back in stms. True when there is one.
        /// </summary>
        public static bool checkForEulaUpdates(string serialNo, out List<JSONEULAStatement> stms)
        {
            stms = new List<JSONEULAStatement>();
            // Blocks the calling thread until the request completes; a failed list request returns
            // false with an empty stms.
            JSONHttpResponse list = BelbedexCloudLicense.GetEULAList(serialNo).GetAwaiter().GetResult();
            if (!list.isSuccess())
            {
                return false;
            }
            List<JSONEULAApprovalStatus> approvals = null;
            // A failed status request leaves approvals null, which pendingStatements treats as no
            // answers, so every published statement comes back pending.
            JSONHttpResponse status = BelbedexCloudLicense.CheckEULAStatus(serialNo).GetAwaiter().GetResult();
            if (status.isSuccess())
            {
                approvals = status.getDataAsObject<List<JSONEULAApprovalStatus>>();
            }
            stms = pendingStatements(list.getDataAsObject<List<JSONEULAStatement>>(), approvals);
            return stms.Count > 0;
        }

        /// <summary>
        /// A statement stays pending unless some approval with the same STM_ID is APPLIED; refused
        /// or missing answers keep it. Null lists count as empty. Example: statements A and B,
        /// approvals A applied and B refused, gives [B].
        /// </summary>
        internal static List<JSONEULAStatement> pendingStatements(List<JSONEULAStatement> all, List<JSONEULAApprovalStatus> approvals)
        {
            approvals = approvals ?? new List<JSONEULAApprovalStatus>();
            return (all ?? new List<JSONEULAStatement>())
                .Where(stm => !approvals.Any(a => a.STM_ID == stm.STM_ID && a.is_applyed == JSONEULAApprovalStatus.APPLIED))
                .ToList();
        }

        /// <summary>
        /// Reads key + "_" + mLang, e.g. "STM_TITLE_FR"; a missing or empty entry falls back to the
        /// "_EN" entry, which is read with the indexer.
        /// </summary>
        private string localized(JSONEULAStatement stm, string key)
        {
            Dictionary<string, string> d = stm.toDictionary();
            string v;
            if (d.TryGetValue(key + "_" + mLang, out v) && !string.IsNullOrEmpty(v))
            {
                return v;
            }
            return d[key + "_EN"];
        }

        private void updateAccept()
        {
            // Select's index pairs statement i with mChecks[i]; optional statements never block
            // Accept. With no statements, All over an empty sequence is true, so Accept is
            // enabled.
            btnAccept.Enabled = mStms.Select((stm, i) => stm.Mandatory != JSONEULAStatement.MANDATORY || mChecks[i].Checked).All(ok => ok);
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // One UTC timestamp in invariant format is shared by every record of this click.
            string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Records every statement, not only the ticked ones: ticked gives APPLIED, unticked
            // gives REFUSED, which can only be an optional one since Accept needs all mandatory
            // ticks.
            StmAppliedList = mStms.Select((stm, i) => new JSONEULAApprovalStatus()
            {
                STM_ID = stm.STM_ID,
                product_code = stm.product_code,
                Date = now,
                is_applyed = mChecks[i].Checked ? JSONEULAApprovalStatus.APPLIED : JSONEULAApprovalStatus.REFUSED
            }).ToList();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void FormEula_Load(object sender, EventArgs e)
        {
            lblTitle.Text = T.getText("STR_EULA_TITLE", new string[] { mSerialNo });
            btnAccept.Text = T.getText("STR_ACCEPT").ToUpper();
            btnDecline.Text = T.getText("STR_DECLINE").ToUpper();

            foreach (JSONEULAStatement stm in mStms)
            {
                // Mandatory titles get a " *" suffix; STM_ID stands in when the localized title is
                // null.
                CheckBox cb = FormGpdr.addStatement(panelStms, (localized(stm, "STM_TITLE") ?? stm.STM_ID) + (stm.Mandatory == JSONEULAStatement.MANDATORY ? " *" : ""),
                                                    localized(stm, "STM_CONTENT"), localized(stm, "STM_URL"));
                // Re-evaluates Accept after each tick change.
                cb.CheckedChanged += (s, a) => updateAccept();
                mChecks.Add(cb);
            }
            // First evaluation once all boxes exist, so Accept starts disabled when a mandatory
            // statement is present.
            updateAccept();
            HideTitlebarIcon(this, true);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.panelStms = new FlowLayoutPanel();
            this.panelButtons = new Panel();
            this.btnAccept = new StyledButton1();
            this.btnDecline = new StyledButton1();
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
            // btnAccept
            this.btnAccept.Location = new Point(250, 10);
            this.btnAccept.Size = new Size(140, 45);
            this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
            // btnDecline
            this.btnDecline.Location = new Point(400, 10);
            this.btnDecline.Size = new Size(140, 45);
            this.btnDecline.DialogResult = DialogResult.Cancel;
            // panelButtons
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Height = 65;
            this.panelButtons.Controls.Add(this.btnAccept);
            this.panelButtons.Controls.Add(this.btnDecline);
            // FormEula
            this.CancelButton = this.btnDecline;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(560, 520);
            this.Controls.Add(this.panelStms);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEula";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.FormEula_Load);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
