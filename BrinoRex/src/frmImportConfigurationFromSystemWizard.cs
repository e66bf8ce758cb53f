/*
 * Runs a two-step wizard for importing one of the configurations held by the devices. The caller
 * fills ConfigurationList, calls resetSteps, and shows the form. Step 0 lists the configurations,
 * and Next records the chosen one. Step 1 takes the installer password, and Import hides the
 * window before raising NewImportOperation. Handlers then read SelectedConfigRaw and
 * InstallerPassword. mStep is the only state that tells next() which step it is on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using USharpShared;

namespace BrinoRex
{
    /// <summary>
    /// Import of a configuration from the system: step 1 picks one of the configurations the
    /// devices hold (system id, date, devices), step 2 takes the installer password of that
    /// configuration (empty keeps the project's one), then NewImportOperation starts the import.
    /// The window is made once and shown again for each import (closing hides it).
    /// </summary>
    public class frmImportConfigurationFromSystemWizard : Form
    {
        /// <summary>
        /// Raised only from step 1, and only after the window is hidden, so handlers see the final
        /// InstallerPassword and SelectedConfigRaw.
        /// </summary>
        public event EventHandler NewImportOperation;

        private readonly ListView lvConfigurations;
        private readonly TextBox txtPassword;
        private readonly Label lblStep;
        private readonly Button btnNext;
        private readonly Button btnBack;
        /// <summary>
        /// Holds the data behind the list view, which is rebuilt from its values whenever the
        /// setter runs.
        /// </summary>
        private Dictionary<string, ConfigurationListItem> mConfigurations = new Dictionary<string, ConfigurationListItem>();
        /// <summary>
        /// 0 means the configuration list is shown, and 1 means the password box is shown; showStep
        /// sets it.
        /// </summary>
        private int mStep;

        public string InstallerPassword { get; private set; }
        /// <summary>
        /// Holds the TimeStamp of the chosen item, not its SystemId; it is 0 until step 0 is passed
        /// or after resetSteps.
        /// </summary>
        public long SelectedConfigRaw { get; private set; }

        public Dictionary<string, ConfigurationListItem> ConfigurationList
        {
            get { return mConfigurations; }
            set
            {
                // A null value becomes an empty dictionary, so the getter never returns null and
                // the loop below simply adds no rows.
                mConfigurations = value ?? new Dictionary<string, ConfigurationListItem>();
                lvConfigurations.Items.Clear();
                foreach (ConfigurationListItem c in mConfigurations.Values)
                {
                    ListViewItem item = new ListViewItem(c.SystemId.ToString());
                    item.SubItems.Add(UtilityClass.Utils.ConvertEpochToLocalTime(c.TimeStamp).ToString());
                    item.SubItems.Add(c.Devices.ToString());
                    // The Tag keeps the item itself so next() can read it back without parsing the
                    // row text.
                    item.Tag = c;
                    lvConfigurations.Items.Add(item);
                }
                // Preselecting the first row lets Next work without a click; with no rows, Next on
                // step 0 does nothing.
                if (lvConfigurations.Items.Count > 0)
                    lvConfigurations.Items[0].Selected = true;
            }
        }

        public frmImportConfigurationFromSystemWizard(Form father)
        {
            Owner = father;
            Text = T.getText("STR_IMPORT_CONFIGURATION_FROM_SYSTEM");
            ClientSize = new Size(520, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;

            lblStep = new Label { Location = new Point(12, 12), Size = new Size(496, 36) };
            lvConfigurations = new ListView { Location = new Point(12, 52), Size = new Size(496, 190), View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            lvConfigurations.Columns.Add(T.getText("STR_SYSTEM_ID"), 150);
            lvConfigurations.Columns.Add(T.getText("STR_CONFIG_TIMESTAMP"), 220);
            lvConfigurations.Columns.Add(T.getText("STR_DEVICES"), 100);
            // It sits in the same area as the list view; showStep makes exactly one of them
            // visible.
            txtPassword = new TextBox { Location = new Point(12, 60), Width = 496, UseSystemPasswordChar = true };
            btnBack = new Button { Text = T.getText("STR_BACK"), Location = new Point(232, 256), Size = new Size(86, 32) };
            btnNext = new Button { Location = new Point(326, 256), Size = new Size(86, 32) };
            Button btnCancel = new Button { Text = T.getText("STR_CANCEL"), Location = new Point(420, 256), Size = new Size(86, 32) };
            Controls.AddRange(new Control[] { lblStep, lvConfigurations, txtPassword, btnBack, btnNext, btnCancel });

            btnNext.Click += (s, e) => next();
            btnBack.Click += (s, e) => showStep(0);
            btnCancel.Click += (s, e) => Hide();
            // A close by the user is turned into Hide, so the same instance can be shown again;
            // closes for other reasons, such as application exit, go through.
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
            showStep(0);
        }

        /// <summary>
        /// Hiding keeps the old values, so this must run before each reuse, otherwise a stale
        /// password or selection would carry over.
        /// </summary>
        public void resetSteps()
        {
            InstallerPassword = null;
            SelectedConfigRaw = 0;
            txtPassword.Text = "";
            showStep(0);
        }

        private void showStep(int step)
        {
            mStep = step;
            lvConfigurations.Visible = step == 0;
            txtPassword.Visible = step == 1;
            btnBack.Visible = step == 1;
            lblStep.Text = step == 0 ? T.getText("STR_SELECT_CONFIGURATION_TO_IMPORT") : T.getText("STR_INSERT_INSTALLER_PASSWORD_OF_CONFIGURATION");
            btnNext.Text = step == 0 ? T.getText("STR_NEXT") : T.getText("STR_IMPORT");
        }

        private void next()
        {
            if (mStep == 0)
            {
                // With nothing selected, the wizard stays on step 0.
                if (lvConfigurations.SelectedItems.Count == 0)
                    return;
                SelectedConfigRaw = ((ConfigurationListItem)lvConfigurations.SelectedItems[0].Tag).TimeStamp;
                showStep(1);
                return;
            }
            // An empty box gives null, which keeps the project's installer password; any text,
            // even a single space, is used as given.
            InstallerPassword = txtPassword.Text.Length > 0 ? txtPassword.Text : null;
            Hide();
            NewImportOperation?.Invoke(this, EventArgs.Empty);
        }
    }
}
