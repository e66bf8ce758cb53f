/*
 * Lists the local network interfaces. On start it joins the chosen one through UPTKManager on a
 * BackgroundWorker, enumerates devices if that worked, and then detects the NorviDor version. When
 * the worker ends, whether it succeeded or not, the form hides itself, shows FormReport modally
 * and closes. mReportShown tells the FormClosed handler whether to show the parent form again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FensaRa.Uptk;
using IITShared;
using USharpShared;

namespace IITLauncher
{
    /// <summary>
    /// Check system version: the user picks the network adapter of the site; the launcher joins
    /// the site through UPTK, enumerates the devices, detects the NorviDor version and shows the
    /// report. Closing without a check brings the launcher back.
    /// </summary>
    public class FormConnectUPTK : Form
    {
        private FormIntro mParent;
        private Label labelAdapter;
        private ComboBox comboAdapters;
        private Button buttonStart;
        private Label labelStatus;
        /// <summary>
        /// Set before the report opens, so the later Close does not bring back the parent.
        /// </summary>
        private bool mReportShown = false;

        public FormConnectUPTK(FormIntro parent)
        {
            mParent = parent;
            InitializeComponent();
            foreach (InterfaceDefinition nic in InterfaceDefinition.getLocalInterfaces())
                comboAdapters.Items.Add(nic);
            // The first adapter is preselected; with no adapters the start button does nothing.
            if (comboAdapters.Items.Count > 0)
                comboAdapters.SelectedIndex = 0;
        }

        /// <summary>
        /// Folder of the launcher's UPTK data, as UPTKManager.startProvisioning() chooses it.
        /// </summary>
        public static string getUPTKWorkPath()
        {
            return Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)), Application.ProductName);
        }

        /// <summary>
        /// Selects the adapter and starts UPTK on it, once per adapter.
        /// </summary>
        public static bool connect(InterfaceDefinition nic)
        {
            InterfaceDefinition current = UPTKManager.Instance.SelectedInterface;
            // A connected interface with the same MAC and IP returns true without reselecting it
            // or starting provisioning again.
            if (current != null && current.IsConnected && current.MacAddr == nic.MacAddr && current.IpAddr == nic.IpAddr)
                return true;
            UPTKManager.Instance.SelectedInterface = nic;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(getUPTKWorkPath());
            return UPTKManager.Instance.startProvisioning(getUPTKWorkPath());
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            InterfaceDefinition nic = comboAdapters.SelectedItem as InterfaceDefinition;
            if (nic == null)
                return;
            // Both controls stay disabled, because the form closes once the worker ends.
            buttonStart.Enabled = false;
            comboAdapters.Enabled = false;
            labelStatus.Text = T.getText("STR_CONNECTING");

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, a) =>
            {
                bool toolsNotFound = false;
                if (connect(nic))
                {
                    UPTKManager.Instance.enumerateDevices();
                }
                // Runs even when connect fails; toolsNotFound is not read afterwards.
                NorviDorFirmwareUtils.Instance.detectNorviDorVersion(ref toolsNotFound);
            };
            worker.RunWorkerCompleted += (s, a) =>
            {
                // A failed check is only logged, and the report is shown anyway.
                if (a.Error != null)
                    Logger.log("System version check failed: " + a.Error.Message);
                mReportShown = true;
                Hide();
                // ShowDialog blocks until the report closes. The Close after it then raises
                // FormClosed, which leaves the parent hidden because mReportShown is true.
                new FormReport(mParent).ShowDialog();
                Close();
            };
            worker.RunWorkerAsync();
        }

        private void FormConnectUPTK_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only when the user closed the form without starting a check.
            if (!mReportShown)
                mParent.Show();
        }

        private void InitializeComponent()
        {
            labelAdapter = new Label();
            comboAdapters = new ComboBox();
            buttonStart = new Button();
            labelStatus = new Label();
            labelAdapter.Location = new Point(12, 12);
            labelAdapter.Size = new Size(400, 24);
            labelAdapter.Text = T.getText("STR_NETWORK_ADAPTER_CHOICE");
            comboAdapters.DropDownStyle = ComboBoxStyle.DropDownList;
            comboAdapters.Location = new Point(12, 40);
            comboAdapters.Size = new Size(250, 24);
            buttonStart.Location = new Point(270, 38);
            buttonStart.Size = new Size(142, 28);
            buttonStart.Text = T.getText("STR_CHECK_SYSTEM_VERSION");
            buttonStart.Click += buttonStart_Click;
            labelStatus.Location = new Point(12, 76);
            labelStatus.Size = new Size(400, 24);
            ClientSize = new Size(424, 110);
            Controls.Add(labelAdapter);
            Controls.Add(comboAdapters);
            Controls.Add(buttonStart);
            Controls.Add(labelStatus);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = T.getText("STR_CHECK_SYSTEM_VERSION");
            FormClosed += FormConnectUPTK_FormClosed;
        }
    }
}
