using System;
using System.Drawing;
using System.Windows.Forms;
using FensaRa.Uptk;
using IITShared.IPerFWInfo;
using USharpShared;

namespace IITLauncher.LauncherWizard
{
    /// <summary>
    /// Firmware upgrade of the site to a NorviDor version: shows the release of the manifest,
    /// lets the user pick the site's adapter, checks the PC network settings against the site
    /// configuration and hands over to the firmware updater (FWUModel), then the launcher exits.
    /// </summary>
    public class FWUP01 : Form
    {
        private string mTargetVersion;
        private IPerFWInfoManager.IPerRelease mRelease;
        private Label labelIntro;
        private ComboBox comboAdapters;
        private Button buttonStart;
        private bool mHandedOver = false;

        public FWUP01(string targetVersion)
        {
            mTargetVersion = targetVersion;
            mRelease = IPerFWInfoManager.Instance.getWellKnownReleaseInfo(targetVersion);
            InitializeComponent();
            labelIntro.Text = T.getText("STR_FW_UPGRADE_INTRO", new string[] { targetVersion, mRelease != null ? mRelease.displayName : "?" });
            foreach (InterfaceDefinition nic in InterfaceDefinition.getLocalInterfaces())
                comboAdapters.Items.Add(nic);
            if (comboAdapters.Items.Count > 0)
                comboAdapters.SelectedIndex = 0;
            buttonStart.Enabled = mRelease != null;
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            InterfaceDefinition nic = comboAdapters.SelectedItem as InterfaceDefinition;
            if (nic == null)
                return;
            UPTKManager.Instance.SelectedInterface = nic;
            // A mismatch opens the network-settings dialog, which starts the wizard again or
            // brings the launcher back.
            if (!FormIntro.Instance.checkNetworkSettings())
            {
                mHandedOver = true;
                Close();
                return;
            }
            if (FWUModel.getInstance().launchUpdater(mRelease, nic))
            {
                Environment.Exit(0);
            }
            MessageBox.Show(this, T.getText("STR_UNABLE_TO_FIND_EXE_TEXT", new string[] { FWUModel.getUpdaterPath() }),
                T.getText("STR_PROBLEM_DETECTED"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void FWUP01_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!mHandedOver)
                FormIntro.Instance.Show();
        }

        private void InitializeComponent()
        {
            labelIntro = new Label();
            comboAdapters = new ComboBox();
            buttonStart = new Button();
            labelIntro.Location = new Point(12, 12);
            labelIntro.Size = new Size(420, 48);
            comboAdapters.DropDownStyle = ComboBoxStyle.DropDownList;
            comboAdapters.Location = new Point(12, 68);
            comboAdapters.Size = new Size(320, 24);
            buttonStart.Location = new Point(340, 66);
            buttonStart.Size = new Size(92, 28);
            buttonStart.Text = T.getText("STR_START");
            buttonStart.Click += buttonStart_Click;
            ClientSize = new Size(444, 106);
            Controls.Add(labelIntro);
            Controls.Add(comboAdapters);
            Controls.Add(buttonStart);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = T.getText("STR_FW_UPGRADE_SITE");
            FormClosed += FWUP01_FormClosed;
        }
    }
}
