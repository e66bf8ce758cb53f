using ZalneTro;
using IITShared;
using BrinoRex.Projects;
using FensaRa.Uptk;
using USharpShared;
using System;
using System.Threading;
using System.Windows.Forms;

namespace BrinoRex
{
    public partial class usrPanelMaintenance : UserPanel, PanelBase
    {
        private MaintenanceModel mModel;
        public MaintenanceModel Model
        {
            set
            {
                mModel      = value;
            }
        }

        private bool mServerlessButtonEnabled   = true;
        private bool mServerDetected            = false;
        private int mConfigLockOp               = 2;
        private System.Windows.Forms.Timer mTmrRefresh;

        private long[] mConnectedSystemIds      = null;
        private long mConnectedSystemConfigTs   = 0;

        private int mCnt    = 0;

        private int mEraseSystemCoolDown    = 0;
        private const int ERASE_COOLDOWN_STEPS     = 4;
        private bool mIsDeletingConfiguration = false;

        public usrPanelMaintenance(System.Windows.Forms.Form father) : base()
        {
            this.InitializeComponent();

            if (!Global.IsDesignerHosted(this))
            {
                UPTKManager.Instance.DevicesMapChanged += Instance_OnUPTKDevicesMapChanged;
                UPTKManager.Instance.ServerDetectedInServerlessMode += Instance_ServerDetectedInServerlessMode;
                Models.Instance.ModelMaintenance.ChangedStatus += Instance_OnChangedStatus;
                Models.Instance.ModelDiagnostic.DiagnosticDataDone += Instance_DiagnosticDataDone;

                Models.Instance.ModelFirmware.FirmwareMismatchDetected += Instance_FirmwareMismatchDetected;
                Models.Instance.ModelFirmware.NoFirmwareMismatchDetected += Instance_NoFirmwareMismatchDetected;
            }

            mTmrRefresh = new System.Windows.Forms.Timer();
            mTmrRefresh.Interval = 5000;
            mTmrRefresh.Tick += TmrRefresh_Tick;
        }

        private void Instance_NoFirmwareMismatchDetected(object sender)
        {
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                refreshFWUStatus();
            }));
        }

        private void Instance_FirmwareMismatchDetected(object sender, string detectedVersion)
        {
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                refreshFWUStatus();
            }));
        }

        private void Instance_OnUPTKDevicesMapChanged(object sender, EventArgs e)
        {
            mServerlessButtonEnabled = !mServerDetected; //this is the only way to lower the flag

            mConnectedSystemConfigTs = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out mConnectedSystemIds);

            refreshUI();
        }

        private void Instance_OnChangedStatus(object sender, bool serverDetected, bool serverlessButtonEnabled)
        {
            this.mServerDetected = serverDetected;
            this.mServerlessButtonEnabled = serverlessButtonEnabled;

            mConnectedSystemConfigTs = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out mConnectedSystemIds);

            refreshUI();
        }

        private void Instance_DiagnosticDataDone(object sender, int numDevices)
        {
            mServerlessButtonEnabled = !mServerDetected; //this is the only way to lower the flag

            mConnectedSystemConfigTs = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out mConnectedSystemIds);

            refreshUI();
        }

        private void Instance_ServerDetectedInServerlessMode(object sender)
        {
            this.mServerDetected = true;
            this.mServerlessButtonEnabled = false;

            refreshUI();
        }

        public void DisposeObjects()
        {
            if (mTmrRefresh != null)
            {
                mTmrRefresh.Stop();
                mTmrRefresh.Dispose();
            }
        }

        private void usrPanelMaintenance_Load(object sender, EventArgs e)
        {
            btnSetServerlessMode.Text                               = T.getText("STR_SET_SERVERLESS_MODE");
            btnMulticastReboot.Text                                 = T.getText("STR_MULTICAST_REBOOT");

            lblSiteConfiguration.Text                               = T.getText("STR_SITE_CONFIG");
            lblSiteConfigurationDescription.Text                    = T.getText("STR_SITE_CONFIG_DESCRIPTION");

            clpsGroupSystem.Title                                   = T.getText("STR_SITE_MAINTENANCE");

            lblFUP.Text                                             = T.getText("STR_FIRMWARE_UPGRADE_TITLE");
            lblFUPDescr.Text                                        = T.getText("STR_FIRMWARE_UPGRADE_DESCRIPTION_OK");
            btnPerformFUP.Text                                      = T.getText("STR_FIRMWARE_UPGRADE_PERFORM");
            lblFUPDescr.Visible     = lblFUP.Visible                = btnPerformFUP.Visible = false;

            refreshUI();
            disableTabStop(this);
        }

        public void refreshUI()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    refreshUI();
                }));
                return;
            }

            if (!mEnabled && Project.Instance != null)
            {
                if (Models.Instance.ModelApplication.isOfflineMode)
                    mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO");
                else if (Models.Instance.ModelConfiguration.IsConfigurationDistributionOngoing())
                    mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO_DISTRIBUTION_ONGOING");
                else
                    mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO_CONFIGURATION");

                mLblNotEnabled.Text = mNotEnabledText;
                return;
            }

            clpsGroupSystem.Text                        = T.getText("STR_SYSTEM");
            lblSystem.Text                              = T.getText("STR_SYSTEM_ARCHITECTURE");
            btnSetServerlessMode.Text                   = T.getText("STR_SET_SERVERLESS_MODE");
            lblWarning.Text                             = T.getText("STR_SERVER_MODE_WARNING");

            if (mServerDetected)
            {
                lblSystemMode.Text                      = T.getText("STR_SERVER_MODE");
                lblSystemDescription.Text               = T.getText("STR_SERVER_MODE_DESCRIPTION");
            }
            else
            {
                lblSystemMode.Text                      = T.getText("STR_SERVERLESS_MODE");
                lblSystemDescription.Text               = T.getText("STR_SERVERLESS_MODE_DESCRIPTION");
            }

            InterfaceDefinition netIf = UPTKManager.Instance.SelectedInterface;
            btnSetServerlessMode.Enabled = mServerlessButtonEnabled && netIf != null && netIf.IsConnected;

            lblWarning.Visible =  mServerlessButtonEnabled && Models.Instance.ModelDiagnostic.NumDevicesInServerMode > 0;

            int numCompatibleDevices                    = Models.Instance.ModelDiagnostic.NumDevicesAlive;
            int numConfiguredDevices                    = Models.Instance.ModelDiagnostic.NumDevicesAliveAndConfiguredIncludingStupidOnes;
            buttonEraseConfigOnAllDevices.Text          = T.getText("STR_ERASE_ALL");
            lblNumberOfConfiguredDevices.Text           = T.getText("STR_NUMBER_OF_CONFIGURED_DEVICES", new string[] { numConfiguredDevices.ToString(), numCompatibleDevices.ToString() });

            if (UPTKManager.Instance.DeletingConfiguration)
            {
                lblNumberOfConfiguredDevices.Text       += " - " + T.getText("STR_DELETING_CONFIGURATION_IN_PROGRESS");
             
                for (int i = 0; i < mCnt; i++)
                {
                    lblNumberOfConfiguredDevices.Text += ".";
                }

                if (mCnt++ >= 3)
                    mCnt = 0;
            }

            if (mConnectedSystemConfigTs == 0 || mConnectedSystemIds.Length == 0)
            {
                lblSiteConfigurationInfo.Text       = T.getText("STR_SITE_CONFIG_INFO_NC");
            }
            else
            {
                lblSiteConfigurationInfo.Text       = T.getText("STR_SITE_CONFIG_INFO", new string[] { UtilityClass.Utils.ConvertEpochToLocalTime(mConnectedSystemIds[0]).ToString(), UtilityClass.Utils.ConvertEpochToLocalTime(mConnectedSystemConfigTs).ToString() });
            }

            bool isRemote                               = Project.Instance != null && Project.Instance.getProjectSettigs().isRemote;
            btnMulticastReboot.Enabled                  = Models.Instance.ModelConfiguration.isReady && !isRemote;
            buttonEraseConfigOnAllDevices.Enabled       = Models.Instance.ModelConfiguration.isReady && !isRemote && !mIsDeletingConfiguration;
            btnPerformFUP.Enabled                       = Models.Instance.ModelConfiguration.isReady;

            #if (!USHARP_FWU_DISABLED)
            if (Models.Instance.ModelConfiguration.isReady)
            {
                refreshFWUStatus();
            }
            else
            {
                lblFUPDescr.Visible     = lblFUP.Visible            = btnPerformFUP.Visible = false;
            }
            #endif
        }

        private void refreshFWUStatus()
        {
            Logger.log("Refresh FWU status...");

            lblFUPDescr.Visible     = lblFUP.Visible            = btnPerformFUP.Visible     = true;

            FirmwareModel.eFirmwareCheckStatus eCheckRes = Models.Instance.ModelFirmware.GetFirmwareCheckStatus;

            btnPerformFUP.Enabled       = false;
            btnPerformFUP.Visible       = true;

            switch (eCheckRes)
            {
                case FirmwareModel.eFirmwareCheckStatus.eChecking:
                {
                    lblFUPDescr.Text                        = T.getText("STR_FIRMWARE_UPGRADE_DESCRIPTION_CHECKING") + "...";
                    break;
                }
                case FirmwareModel.eFirmwareCheckStatus.eNotAvailable:
                {
                    lblFUPDescr.Text                        = T.getText("STR_FIRMWARE_UPGRADE_DESCRIPTION_NOT_AVAILABLE");
                    btnPerformFUP.Visible                   = false;
                    break;
                }
                case FirmwareModel.eFirmwareCheckStatus.eMismatch:
                {
                    lblFUPDescr.Text                        = T.getText("STR_FIRMWARE_UPGRADE_DESCRIPTION_KO", new string[] { Models.Instance.ModelFirmware.AdvisedReleaseName });
                    btnPerformFUP.Enabled                   = true;
                    break;
                }
                default:
                {
                    lblFUPDescr.Text                        = T.getText("STR_FIRMWARE_UPGRADE_DESCRIPTION_OK", new string[] { Models.Instance.ModelFirmware.AdvisedReleaseName });
                    break;
                }
            }
        }

        private void btnSetServerlessMode_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(frmMain.instance))
            {
                bool ret =  ConfigurationManager.checkCableConnection();
                if (!ret)
                {
                    return;
                }

                if (MessageBox.Show(this, T.getText("STR_WARNING_FORCING_SERVERLESS_MODE_DESCRIPTION"), T.getText("STR_WARNING_FORCING_SERVERLESS_MODE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
                {
                    string result           = (string)WaitWindow.Show(WorkerMethodMakeServerless, T.getText("STR_"), false);
                    if (result == null || result.Equals("TIMEOUT"))
                    {
                        MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"));
                        return;
                    }

                    if(result.Equals("OK"))
                    {
                        MessageBox.Show(T.getText("STR_ALL_DEVICES_ARE_NOW_IN_SERVERLESS_MODE"), T.getText("STR_SUCCESS"));
                    }
                    else
                    {
                        MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    }
                }
            }
        }

        private void WorkerMethodMakeServerless(object sender, WaitWindowEventArgs e)
        {
            e.Result                = "ERROR";

            WaitWindow.Instance.setProgress(5);
            WaitWindow.Instance.setText(T.getText("STR_SENDING_REQUEST"));

            int count               = 90;
            System.Threading.Thread.Sleep(5000);
            while (count-- > 0)
            {
                mModel.MakeNetworkServerless();

                int serverCount         = Models.Instance.ModelDiagnostic.NumDevicesInServerMode;
                int serverlessCount     = Models.Instance.ModelDiagnostic.NumDevicesAlive;

                float perc              = (5 + ((90 - count) * 95) / 90);
                if (perc > 100.0f)
                    perc                = 100.0f;

                WaitWindow.Instance.setProgress((int)Math.Round(perc));
                WaitWindow.Instance.setText(T.getText("STR_SERVERLESS_MODE_PROCESSING", new string[] { serverlessCount.ToString() }));

                System.Threading.Thread.Sleep(1000);
            }

            e.Result                = "OK";
        }

        private void buttonEraseConfigOnAllDevices_Click(object sender, EventArgs e)
        {
            bool ret =  ConfigurationManager.checkCableConnection();
            if (!ret)
            {
                return;
            }

            if (MessageBox.Show(T.getText("STR_WARNING_ERASE_ALL"), T.getText("STR_WARNING"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
            {
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.EXTCAP.EXTCAP_RST_ALL, true, UPTKManager.Instance.SelectedInterface.MacAddr);
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.EXTCAP.EXTCAP_CONFIG_CLEAR, true, UPTKManager.Instance.SelectedInterface.MacAddr);
                UPTK_Extension.UPTK_Extension_Wrapper.SetLocalCap((int)UPTK_Extension.UPTK_Extension_Wrapper.EXTCAP.EXTCAP_FACT_RESET, true, UPTKManager.Instance.SelectedInterface.MacAddr);
                UPTKManager.Instance.startDeletingConfiguration(true);

                mIsDeletingConfiguration = true;
                mCnt = 0;
                buttonEraseConfigOnAllDevices.Enabled = false;
                mTmrRefresh.Start();
                mConnectedSystemConfigTs = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out mConnectedSystemIds);
                refreshUI();
            }
        }


        private void TmrRefresh_Tick(object sender, EventArgs e)
        {
            Models.Instance.ModelDiagnostic.clearConfigurationsList();
            Models.Instance.ModelDiagnostic.DeleteConfigOnStupidDevices();
            mConnectedSystemConfigTs    = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out mConnectedSystemIds);

            if (Models.Instance.ModelDiagnostic.NumDevicesAliveAndConfiguredIncludingStupidOnes == 0)
            {
                if (mEraseSystemCoolDown++ > ERASE_COOLDOWN_STEPS)
                {
                    mIsDeletingConfiguration           = false;
                    mEraseSystemCoolDown               = 0;
                    UPTKManager.Instance.stopDeletingConfiguration();
                    mTmrRefresh.Stop();

                    for (int i = 0; i < 3; i++)
                    {
                        Models.Instance.ModelDiagnostic.StdIntRebootAllDevices(UPTKManager.Instance.SelectedInterface.MacAddr);
                        Thread.Sleep(500);          //sleep 1/2 sec between successive reboot commands to not overload the box.
                    }

                    refreshUI();

                    MessageBox.Show(T.getText("STR_ERASE_ALL_COMPLETED"), T.getText("STR_SUCCESS"));
                    Program.Restart();
                    return;
                }
            }
            
            refreshUI();
        }

        private void usrPanelMaintenance_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                bool enabled                = true;
                setEnabled(enabled);
                refreshUI();
            }
        }

        private void btnMulticastReboot_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(frmMain.instance))
            {
                bool ret = ConfigurationManager.checkCableConnection();
                if (!ret)
                {
                    return;
                }

                if (MessageBox.Show(this, T.getText("STR_WARNING_MULTICAST_REBOOT_DESCRIPTION"), T.getText("STR_WARNING"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
                {
                    string result = (string)WaitWindow.Show(WorkerMethodMultiReboot, T.getText("STR_"), false);
                    if (result == null || result.Equals("TIMEOUT"))
                    {
                        MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"));
                        return;
                    }

                    if (result.Equals("OK"))
                    {
                        MessageBox.Show(T.getText("STR_SYSTEM_REBOOT_OK"), T.getText("STR_SUCCESS"));
                    }
                    else
                    {
                        MessageBox.Show(T.getText("STR_ERROR_SENDING_COMMAND"), T.getText("STR_ERROR"));
                    }
                }
            }
        }

        private void WorkerMethodMultiReboot(object sender, WaitWindowEventArgs e)
        {
            e.Result = "ERROR";

            WaitWindow.Instance.setText(T.getText("STR_SENDING_REQUEST"));


            for (int repCount = 0; repCount < 3; repCount++)
            {
                WaitWindow.Instance.setProgress(30 * (repCount + 1));
	            Models.Instance.ModelDiagnostic.StdIntRebootAllDevices(UPTKManager.Instance.SelectedInterface.MacAddr);
	            Thread.Sleep(2000);
            }

            WaitWindow.Instance.setProgress(100);
            e.Result = "OK";
        }

        private async void btnPerformFUP_Click(object sender, EventArgs e)
        {
            int i       = SharedGlobal.SettingsManager.GetAppSetting<int>("cloudRegion", 0);
            string url      = (i == 0 ? "https://www.cloud.vendor.example" : "cloud.vendor-cn.example");
            // The time server DorroVan checks the parameters' expiry against: the firmware server when a
            // setting names it (as the launcher does), otherwise the cloud host above.
            url             = SharedGlobal.SettingsManager.GetAppSetting<string>("firmwareServerUrl", url);

            await NorviDorGlobals.launchDorroVanAndDie(Program.getIITRestartCommand(), Models.Instance.ModelFirmware.AdvisedReleaseName, Application.StartupPath, url, false, Models.Instance.ModelFirmware.AdvisedReleaseUPTKVersion, Models.Instance.ModelFirmware.AdvisedReleaseSCLVersion);
        }
    }
}
