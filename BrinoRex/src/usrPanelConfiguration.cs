/*
 * Provides the panel through which a configuration is created, imported (from a file, from the
 * connected system or from a backup), edited in the external configurator, distributed to the
 * devices and exported as CMM data. Events from the assigned ConfigurationModel, from UPTKManager,
 * from the diagnostic model and from the security model all end in the same few refresh routines:
 * updateUiStatus, updateConfigurationData, updateOperationProgress and
 * cfgDistUpdateConfigurationStatusUi. Each of these first re-posts itself to the UI thread with
 * BeginInvoke. A few pieces of state link separate calls. _importOk carries a configurator failure
 * back to the click that launched it. The file watcher is armed by Edit and turned off after its
 * first event. mCMMExportFileName is written before the export worker reads it. Model must be
 * assigned before the panel is shown, because most handlers read _model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.Logging;
using USharpShared;
using FendaTia;
using FendaTia.JSONElements;
using FendaTia.BelbedexHttp;
using ZalneTro;
using FensaRa.Uptk;
using System.Threading;
using BrinoRex.Projects;
using UtilityClass;
using static BrinoRex.ConfigurationModel;
using System.Linq;
using System.Diagnostics; 
using System.Net;


namespace BrinoRex
{
    public partial class usrPanelConfiguration : UserPanel, PanelBase
    {
        /// <summary>
        /// Watches the user configuration file while the configurator edits it. Its Path and Filter
        /// are set only in btnCfgDistEdit_Click, and raising is switched off again after the first
        /// Changed event or after a failed configurator run.
        /// </summary>
        System.IO.FileSystemWatcher _fsWatcher;
        /// <summary>
        /// Import-from-system wizard, created on the first click of that button and reused on every
        /// later click, so its NewImportOperation handler is attached exactly once.
        /// </summary>
        frmImportConfigurationFromSystemWizard _frmWiz;
        /// <summary>
        /// Owner form passed to the wizard when it is created.
        /// </summary>
        Form _father;
        /// <summary>
        /// Wires this panel to the model's status, progress, data and import-failure events, and to
        /// the security model's lock-status event. Handlers are added on each assignment and none
        /// are removed here, so a second assignment of the same model would make every handler run
        /// twice.
        /// </summary>
        public ConfigurationModel Model { 
            set { 
                _model = value;
                _model.ChangedStatus += _model_ChangedStatus;
                _model.ChangedTotDevices += _model_ChangedTotDevices;
                _model.OperationProgress += _model_OperationProgress;
                _model.ChangedConfigurationData += _model_ChangedConfigurationData;
                _model.ConfigImportFromFileFailed += _model_ConfigImportFromFileFailed;
                Models.Instance.ModelSecurity.ChangedLockStatus += secMdl_ChangedLockStatus;
            } }
        ConfigurationModel _model;
        /// <summary>
        /// Cleared by _model_ConfigImportFromFileFailed and read after
        /// startConfiguratorProcessForImportFromFile returns. Each import and edit path sets it
        /// back to true, so one failure does not block the next operation.
        /// </summary>
        private bool _importOk = true;
        /// <summary>
        /// Output path chosen in the save dialog. buttonCMMExport_Click stores it before starting
        /// WorkerMethodDoCMMExport, which reads it when it writes the file.
        /// </summary>
        private string mCMMExportFileName = "";
        /// <summary>
        /// Builds the controls, subscribes to the device-toolkit and diagnostic events, and
        /// prepares the file watcher. The watcher is not yet watching any path.
        /// </summary>
        public usrPanelConfiguration(Form father)
        {
            InitializeComponent();
            _father = father;

            // Inside the designer no event hookups are made, so the design surface never touches
            // the Instance singletons.
            if (!Global.IsDesignerHosted(this))
            {
                UPTKManager.Instance.ProvisioningStarted += Instance_ProvisioningStarted;
                UPTKManager.Instance.DeviceEnumerateStart += Instance_DeviceEnumerateStart;
                UPTKManager.Instance.DeviceEnumerateComplete += Instance_DeviceEnumerateComplete;
                UPTKManager.Instance.ConfigDistributionEnabled += Instance_ConfigDistributionEnabled;
                UPTKManager.Instance.ConfigReceiverEnabled += Instance_ConfigReceiverEnabled;
                Models.Instance.ModelDiagnostic.DiagnosticStatsReady += diagnosticStatsReady;
            }

            // Message that the base panel shows while it is disabled.
            mNotEnabledText = T.getText("STR_PANEL_DISABLED_INFO_CONFIGURATION");
            _fsWatcher = new FileSystemWatcher();
            // Marshals the watcher's Changed events onto this control's UI thread, so
            // _fsWatcher_Changed may touch controls and the model directly.
            _fsWatcher.SynchronizingObject = this;
            _fsWatcher.Changed += _fsWatcher_Changed;
            // Localizes the texts at construction time. The designer also wires the Load event,
            // and it runs this same handler again. The handler only assigns fixed texts, so
            // running it twice gives the same result.
            usrPanelConfiguration_Load(null, null);
        }
        void _fsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Raising is switched off on the first Changed event, so a burst of events from one
            // save reaches the model once: the events of that burst already queued for the UI
            // thread (SynchronizingObject) find it off and are dropped. No more events arrive until
            // EnableRaisingEvents is set true again, when the configurator is next opened to edit.
            // The handler asks the installer password in a dialog.
            if (!_fsWatcher.EnableRaisingEvents)
                return;
            _fsWatcher.EnableRaisingEvents = false;
           // A save made while no system is connected is dropped: raising is already off, so the
           // edit reaches the model only through a later Edit that arms the watcher again.
           if (  Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_CONNECTED)
            {
               _model.configurationFileEdited(Project.Instance.getUserConfigurationPath());
            }
        }

        private void Instance_DeviceEnumerateStart(object sender, EventArgs e)
        {
        }

        private void Instance_DeviceEnumerateComplete(object sender, EventArgs e)
        {
            // After a device enumeration the aligned/not-aligned label is recomputed from the
            // model.
            cfgDistUpdateConfigurationStatusUi(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
        }

        private void Instance_ProvisioningStarted(object sender, EventArgs e)
        {
        }

        private void Instance_ConfigDistributionEnabled(object sender, bool enabled)
        {
        }

        private void Instance_ConfigReceiverEnabled(object sender, bool enabled)
        {
        }
        /// <summary>
        /// Refreshes the buttons on every state change. On the transition to STATE_DISTRIBUTED it
        /// also runs the post-distribution cloud steps and commits the project.
        /// </summary>
        private void _model_ChangedStatus(object sender, EventArgs e)
        {
            updateUiStatus();
            if (_model.State == ConfigurationModel._States.STATE_DISTRIBUTED)
            {
                // Rebuilds the CMM data from scratch and fills it with the MAC addresses of the
                // devices currently alive. The false argument differs from the export worker,
                // which passes true.
                ConfigurationManager.instance().initCMMDataFile();
                ConfigurationManager.instance().updateCMMData(Models.Instance.ModelDiagnostic.ListAliveMacAddresses, false);
                // A site ID of -1 means the cloud link was not stored earlier, so the NorviDor UID
                // and site name are sent again. The call blocks until the task completes.
                if (BelbedexCloudShare.getInstance().GetSiteID() == -1)
                {
                    //Secondo tentativo di mettere sul Cloud il collegamento NorviDor - Site Urmet Cloud
                    BelbedexCloudShare.getInstance().SetNorviDorUID(ConfigurationManager.instance().NorviDorUID, ConfigurationManager.instance().SiteName).GetAwaiter().GetResult();
                }
                Logger.log("Config distribution complete");
                // With CMM support enabled, the merged KXML must reach the cloud. This needs both
                // an internet connection and a cloud login; the log line states which of the two
                // was missing.
                if (Global.IsCallMeManagerSupportEnabled())
                {
                    if (!ConfigurationManager.instance().CheckForInternetConnection() || !Global.BelbedexCloudLoggedIn)
                    {
                        if (!Global.BelbedexCloudLoggedIn)
                        {
                            Logger.log("not logged on Urmet Cloud...");
                        }
                        else
                        {
                            Logger.log("no internet connection");
                        }
                        MessageBox.Show(T.getText("STR_ERROR_NO_URMET_CLOUD_IN_DISTRIBUTION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // This early return, like the one after a failed KXML upload, skips the
                        // avatar channel registration and Project.Instance.commit() below.
                        return;
                    }
                    Logger.log("CMM enabled, we need to push KXML on Urmet Cloud");
                    if (!ConfigurationManager.instance().mergeAndStoreKXMLOnUrmetCloud())
                    {
                        MessageBox.Show(T.getText("STR_ERROR_UNABLE_TO_CREATE_CHANNELS_ON_URMET_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    Logger.log("KXML done");
                }
                // Avatar channels are registered only when the configuration has avatar nodes and
                // checkAvatar reports no error. Without a cloud login the user sees an error, but
                // the project is still committed.
                if (ConfigurationManager.instance().hasAvatarNodes() && ConfigurationManager.instance().checkAvatar() == ConfigurationManager.eAvatarError.eAvatarErrorNone)
                {
                    if (!Global.BelbedexCloudLoggedIn)
                    {
                        Logger.log("not logged on Urmet Cloud");
                        MessageBox.Show(T.getText("STR_ERROR_NO_URMET_CLOUD_IN_DISTRIBUTION"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        Logger.log("Registering avatar channels");
                        if (ConfigurationManager.instance().registerAvatarChannels())
                        {
                            MessageBox.Show(T.getText("STR_REGISTERING_IPERCLOUD_CHANNELS_DONE"), T.getText("STR_OPERATION_COMPLETED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(T.getText("STR_ERROR_UNABLE_TO_CREATE_CHANNELS_ON_URMET_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                // Reached on every distributed path except the two CMM returns above.
                Project.Instance.commit();
            }
        }
        /// <summary>
        /// Each progress tick moves the progress bar and also recomputes the alignment label.
        /// </summary>
        private void _model_OperationProgress(object sender, EventArgs e)
        {
            updateOperationProgress();
            cfgDistUpdateConfigurationStatusUi(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
        }
        private void _model_ChangedTotDevices(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Receives the device counts from the diagnostic model. It fills the four counters and
        /// their total, and re-evaluates whether Apply is available.
        /// </summary>
        private void diagnosticStatsReady(object sender,
            int aliveDevices, int aliveDevicesAndConfigurable, int aliveDevicesAndSecurable, int aliveDevicesAndLockable,
            int devicesInConfiguration, int devicesNotInConfiguration, int devicesOlderConfiguration, int devicesNewerConfiguration,
            int devicesWithSamePassword, int devicesWithOlderPassword, int devicesWithNewerPassword,
            int devicesLocked, int devicesUnlocked, int devicesUPTKMismatch)
        {
            if (InvokeRequired)
            {
                // The counts can arrive from another thread, so the call is re-posted to the UI
                // thread with the same arguments and the current invocation returns.
                BeginInvoke((MethodInvoker)delegate ()
                {
                    diagnosticStatsReady(sender,
            aliveDevices, aliveDevicesAndConfigurable, aliveDevicesAndSecurable, aliveDevicesAndLockable,
            devicesInConfiguration, devicesNotInConfiguration, devicesOlderConfiguration, devicesNewerConfiguration,
            devicesWithSamePassword, devicesWithOlderPassword, devicesWithNewerPassword,
            devicesLocked, devicesUnlocked, devicesUPTKMismatch);
                });
                return;
            }
            lblDvcConfigSame.Text = devicesInConfiguration.ToString();
            lblDvcConfigNot.Text = devicesNotInConfiguration.ToString();
            lblDvcConfigOlder.Text = devicesOlderConfiguration.ToString();
            lblDvcConfigNew.Text = devicesNewerConfiguration.ToString();
            // The total is the sum of the four categories. For example, 5 configured, 2 not in
            // configuration, 1 waiting and 0 newer show a total of 8.
            lblDvcConfigTot.Text =
                (devicesInConfiguration + devicesNotInConfiguration +
                devicesOlderConfiguration + devicesNewerConfiguration).ToString();
            // Apply is offered when no distribution is running, a configuration file is available,
            // and either the file differs from the system or at least one device still holds an
            // older configuration. With aligned files and 1 waiting device, Apply is enabled.
            btnApply.Enabled = ((_model.State != ConfigurationModel._States.STATE_DISTRIBUTION) &&    // If none...
               (Project.Instance != null) &&                                            // ...an NORVIDOR configuration...
              Project.Instance.getProjectSettigs().configAvailable &&                   // ...and changes...
              ((!_model.IsConfigurationAlignedToSystem()) ||                             // ...and not aligned...
              (devicesOlderConfiguration > 0)));                                           // ...or we have older devices.
            // The timestamp argument comes from the device toolkit; the label's colour and text
            // depend only on the model's alignment check.
            cfgDistUpdateConfigurationStatusUi(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
        }
        /// <summary>
        /// Reloads the file name, the timestamps and the section layout from the project settings,
        /// then refreshes the buttons through updateUiStatus.
        /// </summary>
        private void updateConfigurationData()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    updateConfigurationData();
                });
                return;
            }
            // The panel is usable offline or once the model is ready (as when it is shown).
            if (!mEnabled && (Models.Instance.ModelApplication.isOfflineMode || _model.isReady))
            {
                setEnabled(true);
            }
            // The full path is kept in Tag and only the file name is shown. With no configuration,
            // both fall back to placeholders.
            if (Project.Instance.getProjectSettigs().configAvailable)
            {
                lblFilePath.Text = Path.GetFileName(Project.Instance.getUserConfigurationPath());
                lblFilePath.Tag = Project.Instance.getUserConfigurationPath();
            }
            else
            {
                lblFilePath.Text = "- - -";
                lblFilePath.Tag = "";
            }
            // When the panel is disabled, this value stays. Otherwise updateUiStatus below
            // replaces it with a rule based on systemId.
            btnEdit.Enabled = (Project.Instance.getProjectSettigs().configTimestamp > 0);
            // A configTimestamp of 0 means no configuration has been saved yet, so the
            // configuration section is collapsed.
            clpExpConfiguration(Project.Instance.getProjectSettigs().configTimestamp == 0);
            lblTimestamp.Text = lblTimestamp.Text = "- - -";
            if (Project.Instance.getProjectSettigs().configTimestamp > 0)
            {
                lblTimestamp.Text = Utils.ConvertEpochToLocalTime(Project.Instance.getProjectSettigs().configTimestamp).ToString();
            }
            // systemId is shown as the creation time; it is converted with the same epoch helper
            // as configTimestamp. At 0 the label keeps its previous text.
            if (Project.Instance.getProjectSettigs().systemId > 0)
            {
                lblCreationTimestamp.Text = Utils.ConvertEpochToLocalTime(Project.Instance.getProjectSettigs().systemId).ToString();
            }
            updateUiStatus();
        }
        private void _model_ChangedConfigurationData(object sender, EventArgs e)
        {
            updateConfigurationData();
        }
        /// <summary>
        /// A lock-status change only recomputes the alignment label.
        /// </summary>
        private void secMdl_ChangedLockStatus(object sender, EventArgs e)
        {
            cfgDistUpdateConfigurationStatusUi(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
        }

        #region Import operations
        /// <summary>
        /// Imports a .ccf file. The file is copied to the project's temporary path and then opened
        /// in the configurator in import mode. The label and backup are updated only if no failure
        /// was reported.
        /// </summary>
        void btnCfgDistImportFromFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = T.getText("STR_IMPORT_CONFIG_FROM_FILE");
            // Only .ccf files are offered. FilterIndex 0 behaves like the first filter, because
            // the dialog's filter index is 1-based.
            ofd.Filter = "ccf files (*.ccf)|*.ccf";
            ofd.FilterIndex = 0;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The chosen file is copied, so the configurator works on the temporary copy
                    // and the user's original is not changed. A copy error is logged and shown,
                    // and nothing else happens.
                    SharedUtils.Copy(ofd.FileName, Project.Instance.getTmpConfigurationPath());
                }
                catch (Exception ex)
                {
                    Logger.log(ex.StackTrace);
                    MessageBox.Show(this, T.getText("STR_IO_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // A failed Edit before leaves _importOk false: this import starts clean.
                _importOk = true;
                // The true argument selects the import behaviour. The same call with false is used
                // by Edit on the user configuration path.
                int retVal = _model.startConfiguratorProcessForImportFromFile(Project.Instance.getTmpConfigurationPath(), true);
                // -1 and -2 are the two error codes handled here: no configuration found and no
                // configurator installed. Any other value falls through to the _importOk check.
                if (retVal == -1)
                {
                    MessageBox.Show(this, T.getText("STR_CONFIGURATION_NOT_FOUND"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (retVal == -2)
                {
                    MessageBox.Show(this, T.getText("STR_NO_CONFIGURATOR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The configurator start returns once its exit was handled: a failure has set
                // _importOk false by then (the failure handler sets it before posting its UI work).
                if (_importOk)
                {
                    frmMain.instance.DoCheckInstallerRights();
                    // Shows the source file marked as imported and keeps its full path in Tag.
                    lblFilePath.Text = ofd.FileName + " (" + T.getText("STR_IMPORTED") + ")";
                    lblFilePath.Tag = ofd.FileName;
                    // After a successful import the old backup is discarded, so
                    // importConfigurationBackupIfNeeded will not offer it again.
                    Project.Instance.deleteConfigurationBackup();
                }
                // Resets the flag for the next operation, whatever the outcome.
                _importOk = true;
            }
        }

        /// <summary>
        /// Ripristina la configurazione dal backup
        /// </summary>
        public void importConfigurationFromBackup()
        {
            // Same flow as the import from file, but the source is the project's backup copy and
            // no file dialog is shown. Without a backup, nothing happens.
            if (Project.Instance.isConfigurationBackupAvailable())
            {
                try
                {
                    SharedUtils.Copy(Project.Instance.getConfigurationBackupPath(), Project.Instance.getTmpConfigurationPath());
                }
                catch (Exception ex)
                {
                    Logger.log(ex.StackTrace);
                    MessageBox.Show(this, T.getText("STR_IO_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Unlike the file import, _importOk is not reset before the call; this flow relies
                // on it being true from the end of the previous operation.
                int retVal = _model.startConfiguratorProcessForImportFromFile(Project.Instance.getTmpConfigurationPath(), true);
                if (retVal == -1)
                {
                    MessageBox.Show(this, T.getText("STR_CONFIGURATION_NOT_FOUND"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (retVal == -2)
                {
                    MessageBox.Show(this, T.getText("STR_NO_CONFIGURATOR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (_importOk)
                {
                    // The label shows a fixed file name instead of the backup's path.
                    lblFilePath.Text = "smartconfig.ccf";
                    lblFilePath.Tag = "smartconfig.ccf";
                    Project.Instance.deleteConfigurationBackup();
                    // [2.3.1] Salvataggio ID Project, in caso di import manuale senza aprire il configuratore.
                    Project.setUrmetCloudNorviDorUID();
                }
                _importOk = true;
            }
        }

        /// <summary>
        /// Raised by the model when the configurator run fails. It may come from another thread;
        /// the flag is set before the UI work is re-posted.
        /// </summary>
        void _model_ConfigImportFromFileFailed(object sender, EventArgs e)
        {
            // Revert all.
            _importOk = false;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    _model_ConfigImportFromFileFailed(sender, e);
                });
                return;
            }
            // The configurator saved nothing to edit (e.g. it refused the password): the watcher
            // armed for the Edit must not take a later change of the file for one.
            _fsWatcher.EnableRaisingEvents = false;
            // Restores the label to the current user configuration, undoing the "imported" text
            // that the import click would otherwise have written.
            if (Project.Instance.getProjectSettigs().configAvailable)
            {
                lblFilePath.Text = Path.GetFileName(Project.Instance.getUserConfigurationPath());
                lblFilePath.Tag = Project.Instance.getUserConfigurationPath();
            }
            else
            {
                lblFilePath.Text = "- - -";
                lblFilePath.Tag = "";
            }

        }
        /// <summary>
        /// The title bar's Collapsed flag drives the visibility of the panel under it.
        /// </summary>
        private void clpsGroupImport_CollapsedChanged(object sender, EventArgs e)
        {
            pnlGroupImport.Visible = !clpsGroupImport.Collapsed;
        }

        private void clpsGroupConfiguration_CollapsedChanged(object sender, EventArgs e)
        {
            pnlGroupConfiguration.Visible = !clpsGroupConfiguration.Collapsed;
            // Calls the resize layout directly, because the configuration section's controls are
            // laid out only while it is expanded.
            usrPanelConfiguration_Resize(null, null);
        }

        #endregion Import operations

        private void clpExpImport(bool collapse)
        {
            clpsGroupImport.Collapsed = collapse;
        }

        private void clpExpConfiguration(bool collapse)
        {
            clpsGroupConfiguration.Collapsed = collapse;
        }

        #region Configuration distribution operations
        /// <summary>
        /// Sets the aligned/not-aligned label from the model. In offline mode it blanks the label
        /// and all five device counters instead.
        /// </summary>
        private void cfgDistUpdateConfigurationStatusUi(int cfgtimestamp = 0)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    cfgDistUpdateConfigurationStatusUi(cfgtimestamp);
                });
                return;
            }
            // Offline there is no system to compare against, so every counter shows the
            // placeholder and the method returns before the alignment check.
            if (Models.Instance.ModelApplication.isOfflineMode)
            {
                lblDvcConfigTot.Text = "- - -";
                lblDvcConfigNew.Text = "- - -";
                lblDvcConfigNot.Text = "- - -";
                lblDvcConfigOlder.Text = "- - -";
                lblDvcConfigSame.Text = "- - -";
                lblConfigurationAligned.Text = "- - -";
                return;
            }
            // Aligned is shown in green and not aligned in red, both upper-cased.
            if (_model.IsConfigurationAlignedToSystem())
            {
                lblConfigurationAligned.Text = T.getText("STR_CFG_ALIGNED").ToUpper();
                lblConfigurationAligned.ForeColor = Color.Green;
            }
            else
            {
                lblConfigurationAligned.Text = T.getText("STR_CFG_NOT_ALIGNED").ToUpper();
                lblConfigurationAligned.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Converts the model's remaining seconds into the time-left label and, during a
        /// distribution, into the progress bar value.
        /// </summary>
        private void updateOperationProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    updateOperationProgress();
                });
                return;
            }
            string timeLeft;
            // Progress is the remaining time in seconds. At 0 or below the label shows the
            // placeholder and is hidden.
            if (_model.Progress > 0)
            {
                timeLeft = _model.Progress.ToString() + " s";
            }
            else
            {
                timeLeft = "- - -";
            }
            lblTimeLeft.Text = timeLeft;
            lblTimeLeft.Visible = (_model.Progress > 0);
            if (_model.State == ConfigurationModel._States.STATE_DISTRIBUTION)
            {
                prgDistributionStatus.Maximum = _model.ProgressMaxValue;
                // The bar counts up as time runs down. With ProgressMaxValue 120 and Progress 30,
                // Value is 90 and the label reads "30 s"; when Progress reaches 0, Value equals
                // Maximum.
                prgDistributionStatus.Value = _model.ProgressMaxValue - _model.Progress;
                prgDistributionStatus.Error = _model.OperationCompletedWithError;
                // A full bar is taken as the end of the operation. The Cancel button is hidden,
                // and the bar text shows timed out or completed depending on
                // OperationCompletedWithError.
                if (prgDistributionStatus.Value == prgDistributionStatus.Maximum)
                {
                    // Operation ended.
                    enableAbort(false);
                    if (_model.OperationCompletedWithError)
                    {
                        prgDistributionStatus.Text = T.getText("STR_OPERATION_TIMED_OUT");
                    }
                    else
                    {
                        prgDistributionStatus.Text = T.getText("STR_OPERATION_COMPLETED");
                    }
                    lblTimeLeft.Visible = false;
                }
                else
                {
                    prgDistributionStatus.Text = "";
                }
            }
        }

        /// <summary>
        /// Importing from the system needs three things: the application is online, the file
        /// differs from the system, and the system is not virgin.
        /// </summary>
        private bool canImportFromSystem()
        {
            return !Models.Instance.ModelApplication.isOfflineMode &&
                   !_model.IsConfigurationAlignedToSystem() &&
                   !_model.IsSystemVirgin();
        }

        /// <summary>
        /// Recomputes which buttons are enabled, which sections are expanded and what the status
        /// labels say, from the application state, the configuration model's state and the project
        /// settings.
        /// </summary>
        private void updateUiStatus()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    updateUiStatus();
                });
                return;
            }
            // While the panel is disabled, only the four "show" buttons are turned off, and the
            // rest of the method is skipped.
            if (!mEnabled)
            {
                btnCfgDistShowDevicesConfigured.Enabled = false;
                btnCfgDistShowDevicesNotInConfiguration.Enabled = false;
                btnCfgDistShowDevicesWaitingForConfiguration.Enabled = false;
                btnCfgDistShowDevicesWithNewConfiguration.Enabled = false;
                return;
            }
            bool offline = Models.Instance.ModelApplication.isOfflineMode;
            bool distributing = (_model.State == ConfigurationModel._States.STATE_DISTRIBUTION);
            bool connected = (Models.Instance.ModelApplication.State == ApplicationModel._States.STATE_CONNECTED);
            long configTimestamp = 0;
            long systemId = 0;
            long[] configTimestamps;
            // Returns the connected system's configuration timestamp, 0 meaning the system holds
            // none, and outputs the per-device timestamps, which are not used here.
            long systemTimestamp = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out configTimestamps);
            if (Project.Instance != null)
            {
                configTimestamp = Project.Instance.getProjectSettigs().configTimestamp;
                systemId = Project.Instance.getProjectSettigs().systemId;
            }

            // A new configuration can be created only when none exists.
            btnCreateNewConfiguration.Enabled = !distributing &&
                (Project.Instance != null) &&
                (Project.Instance.getProjectSettigs().systemId == 0) &&
                (offline || systemTimestamp == 0);

            // This general rule is overwritten in the LOADED, MODIFIED and DISTRIBUTED cases
            // below, where canImportFromSystem() alone decides.
            btnImportFromSystem.Enabled = connected && !distributing && canImportFromSystem();
            btnImportFromFile.Enabled = !distributing;
            // Edit depends on systemId, not on configTimestamp as in updateConfigurationData.
            // Since this runs later, this rule wins when the panel is enabled.
            btnEdit.Enabled = (Project.Instance != null) &&
                (Project.Instance.getProjectSettigs().systemId > 0) &&
                !distributing;

            // Apply is considered only while connected, not distributing, and with the user
            // configuration file present on disk.
            if (connected && !distributing && File.Exists(Project.Instance.getUserConfigurationPath()))
            {
                try
                {
                    // The count of waiting devices is read back from its label. If the label holds
                    // "- - -" instead of a number, int.Parse throws and the catch leaves Apply
                    // disabled.
                    btnApply.Enabled = (Project.Instance != null) &&
                        Project.Instance.getProjectSettigs().configAvailable &&
                        (!_model.IsConfigurationAlignedToSystem() || int.Parse(lblDvcConfigOlder.Text) > 0);
                }
                catch
                {
                    btnApply.Enabled = false;
                }
            }
            else
            {
                btnApply.Enabled = false;
            }

            // Each state sets its own section layout, labels, Cancel visibility and import
            // buttons. Any state not listed keeps the values computed above.
            switch (_model.State)
            {
                // With no configuration loaded, the configuration section stays collapsed until a
                // saved configuration exists.
                case ConfigurationModel._States.STATE_NONE:
                    prgDistributionStatus.Value = 0;
                    lblTimeLeft.Text = "- - -";
                    clpExpImport(false);
                    clpExpConfiguration(Project.Instance == null || configTimestamp == 0);
                    enableAbort(false);
                    btnImportFromFile.Enabled = true;
                    break;
                // The two status labels show an error text when their timestamp is missing, unless
                // the application is offline.
                case ConfigurationModel._States.STATE_LOADED:
                    prgDistributionStatus.Value = 0;
                    if (configTimestamp > 0 || offline)
                    {
                        lblNLM.Text = T.getText("STR_LAST_MODIFIED_ON") + ":";
                    }
                    else
                    {
                        lblNLM.Text = T.getText("STR_ERROR");
                    }
                    if (systemId > 0 || offline)
                    {
                        lblCreated.Text = T.getText("STR_CREATED_ON") + ":";
                    }
                    else
                    {
                        lblCreated.Text = T.getText("STR_ERROR");
                    }
                    lblTimeLeft.Text = "- - -";
                    cfgDistUpdateConfigurationStatusUi(UPTK_Extension.UPTK_Extension_Wrapper.GetConfigTimeStamp());
                    clpExpImport(false);
                    clpExpConfiguration(false);
                    enableAbort(false);
                    // Unlike the earlier assignment, this one does not require a connection.
                    btnImportFromSystem.Enabled = canImportFromSystem();
                    btnImportFromFile.Enabled = true;
                    break;
                // Same layout as LOADED, but the two status labels are left as they are.
                case ConfigurationModel._States.STATE_MODIFIED:
                    prgDistributionStatus.Value = 0;
                    if (configTimestamp > 0)
                    {
                        lblNLM.Text = T.getText("STR_LAST_MODIFIED_ON");
                    }
                    else
                    {
                        lblNLM.Text = T.getText("STR_ERROR");
                    }
                    clpExpImport(false);
                    clpExpConfiguration(false);
                    enableAbort(false);
                    btnImportFromSystem.Enabled = canImportFromSystem();
                    btnImportFromFile.Enabled = true;
                    break;
                // While distributing, Cancel is shown and both import buttons are disabled; the
                // progress text is cleared for updateOperationProgress to fill.
                case ConfigurationModel._States.STATE_DISTRIBUTION:
                    enableAbort(true);
                    if (configTimestamp > 0)
                    {
                        lblNLM.Text = T.getText("STR_LAST_MODIFIED_ON");
                    }
                    else
                    {
                        lblNLM.Text = T.getText("STR_ERROR");
                    }
                    clpExpImport(false);
                    clpExpConfiguration(false);
                    prgDistributionStatus.Text = "";
                    btnImportFromSystem.Enabled = false;
                    btnImportFromFile.Enabled = false;
                    break;
                // Marks the distribution finished. The label reads "applied" when a configuration
                // timestamp exists and shows an error otherwise; the bar text matches.
                case ConfigurationModel._States.STATE_DISTRIBUTED:
                    if (configTimestamp > 0)
                    {
                        lblNLM.Text = T.getText("STR_APPLIED");
                        prgDistributionStatus.Text = T.getText("STR_OPERATION_COMPLETED");
                    }
                    else
                    {
                        lblNLM.Text = T.getText("STR_ERROR");
                        prgDistributionStatus.Text = T.getText("STR_OPERATION_TIMED_OUT");
                    }
                    // The bar is forced full and its error flag cleared, whatever the last
                    // progress tick showed.
                    prgDistributionStatus.Value = prgDistributionStatus.Maximum;
                    prgDistributionStatus.Error = false;
                    // Forces an immediate repaint, because message boxes from _model_ChangedStatus
                    // follow right after this call.
                    prgDistributionStatus.Refresh();
                    enableAbort(false);
                    btnImportFromSystem.Enabled = canImportFromSystem();
                    btnImportFromFile.Enabled = true;
                    cfgDistUpdateConfigurationStatusUi();
                    // Asks the main form to warn if network settings changed; the check itself is
                    // in frmMain.
                    frmMain.instance.showNetworkSettingsChangedWarningIfNeeded();
                    break;
            }
            // The device-list buttons depend only on offline mode. A list window already open is
            // not tracked here, so these lines re-enable its button.
            btnCfgDistShowDevicesConfigured.Enabled = !Models.Instance.ModelApplication.isOfflineMode;
            btnCfgDistShowDevicesNotInConfiguration.Enabled = !Models.Instance.ModelApplication.isOfflineMode;
            btnCfgDistShowDevicesWaitingForConfiguration.Enabled = !Models.Instance.ModelApplication.isOfflineMode;
            btnCfgDistShowDevicesWithNewConfiguration.Enabled = !Models.Instance.ModelApplication.isOfflineMode;
            // The export button is kept hidden. Its Enabled flag still follows CMM support, online
            // mode, alignment and no running distribution.
            buttonCMMExport.Visible = false;
            buttonCMMExport.Enabled = !Models.Instance.ModelApplication.isOfflineMode &&
                (Project.Instance != null) &&
                _model.IsConfigurationAlignedToSystem() &&
                (_model.State != ConfigurationModel._States.STATE_DISTRIBUTION) &&
                Global.IsCallMeManagerSupportEnabled();
        }

        /// <summary>
        /// Starts the configurator on the user configuration path to create a new configuration.
        /// The result comes back through the model's events.
        /// </summary>
        private void btnCreateNewConfiguration_Click(object sender, EventArgs e)
        {
            string configPath = Project.Instance.getUserConfigurationPath();
            _model.startConfiguratorProcessForNewConfiguration(configPath);
        }

        /// <summary>
        /// Opens the existing user configuration in the configurator for editing. A save is picked
        /// up by the file watcher.
        /// </summary>
        private void btnCfgDistEdit_Click(object sender, EventArgs e)
        {
            // Only one configurator at a time; a second click while it is open does nothing.
            if (_model.isConfiguratorOpen())
            {
                return;
            }
            // When the file is older than the system's configuration, the user must confirm with
            // Yes before editing goes on.
            if (_model.IsConfigurationOlderThanSystem())
            {
                DialogResult dr = MessageBox.Show(T.getText("STR_WARNING_EDITING_OLD_CONFIG"), T.getText("STR_WARNING"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dr != DialogResult.Yes)
                {
                    return;
                }
            }
            // The configurator saves the edited file: the watcher marks the configuration modified.
            _fsWatcher.Path = Path.GetDirectoryName(Project.Instance.getUserConfigurationPath());
            _fsWatcher.Filter = Path.GetFileName(Project.Instance.getUserConfigurationPath());
            _fsWatcher.EnableRaisingEvents = true;
            // The flag is reset before the call, so a failure reported while the configurator runs
            // is the only thing that can clear it.
            _importOk = true;
            // false selects edit mode on the user file itself, with no temporary copy as in the
            // imports.
            int retVal = _model.startConfiguratorProcessForImportFromFile(Project.Instance.getUserConfigurationPath(), false);
            if (retVal == -1)
            {
                MessageBox.Show(this, T.getText("STR_CONFIGURATION_NOT_FOUND"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A missing configurator is only reported. The backup is deleted only for return value
            // 0 with no reported failure.
            if (retVal == -2)
            {
                MessageBox.Show(this, T.getText("STR_NO_CONFIGURATOR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // As after an import from file, a successful Edit leaves no backup to restore.
            else if (retVal == 0 && _importOk)
            {
                Project.Instance.deleteConfigurationBackup();
            }
        }

        /// <summary>
        /// Opens the import-from-system wizard with the current list of configurations that the
        /// diagnostic model has found. Without a cable connection, nothing happens.
        /// </summary>
        private void btnCfgDistImportFromSystem_Click(object sender, EventArgs e)
        {
            // checkCableConnection decides alone; this method shows no message of its own.
            if (!ConfigurationManager.checkCableConnection())
            {
                return;
            }

            //Get the norviDor Devices found
            Dictionary<string, ConfigurationListItem> _configurations = Models.Instance.ModelDiagnostic.getConfigurationsList();

            // Create the wizard only once
            if (_frmWiz == null)
            {
                // The owner form is passed so the wizard is tied to the main window, and the
                // handler below starts the import.
                _frmWiz = new frmImportConfigurationFromSystemWizard(_father);
                _frmWiz.NewImportOperation += _frmWiz_NewImportOperation;
            }

            // Pass the configuration List
            _frmWiz.ConfigurationList = _configurations;

            // Show wizard
            _frmWiz.Show();

            // Reset the wizard steps
            _frmWiz.resetSteps();
        }

        /// <summary>
        /// Runs when the wizard confirms an import: it blanks the last-modified label, stores the
        /// wizard's installer password, and starts the import into the user configuration path.
        /// </summary>
        void _frmWiz_NewImportOperation(object sender, EventArgs e)
        {
            lblNLM.Text = "- - -";
            // A null password leaves the project's stored password unchanged.
            if (_frmWiz.InstallerPassword != null)
            {
                Project.Instance.PwdInstaller = _frmWiz.InstallerPassword;
            }
            _model.startImportConfigurationFromSystem(_frmWiz.SelectedConfigRaw, Project.Instance.getUserConfigurationPath());
        }

        /// <summary>
        /// Runs inside the wait window before Apply when CMM support is enabled. Its Result is 2
        /// when changes are allowed, 3 when the cloud cannot be reached, and otherwise whatever
        /// Global.canInstallerMakeChanges returns.
        /// </summary>
        private void UrmetCloudPermissionCheckWorker(object sender, WaitWindowEventArgs e)
        {
            e.Result = 2; //STATO OK

            try
            {
                // With no UID known to the cloud share but a project systemId, the UID is first
                // read from the configuration library and sent to the cloud.
                if ((BelbedexCloudShare.getInstance().getNorviDorUID() == string.Empty) && (Project.Instance.getProjectSettigs().systemId > 0))
                {
                    //[2.5.6] Sincronizzazione NorviDor ---> CLoud 
                    ConfigurationManager.instance().getNorviDorUidFromSmartConfigLib();
                    BelbedexCloudShare.getInstance().SetNorviDorUID(Project.Instance.getProjectSettigs().getNorviDorUID(),
                                                            Project.Instance.getProjectSettigs().siteName).GetAwaiter().GetResult();
                }

                //Verifico lo stato dell'installer
                JSONHttpResponse sets = BelbedexCloudShare.getInstance().ReloadTransferStatus().GetAwaiter().GetResult();
                // A missing response or an HTTP 500 counts as no cloud, result 3.
                if (sets == null || sets.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    e.Result = 3; //NO CLOUD
                    return;
                }
                e.Result = Global.canInstallerMakeChanges();
            }
            catch (Exception)
            {
                // Any exception during the checks is also reported as 3.
                e.Result = 3; //Errore di comunicazione
            }
        }

        /// <summary>
        /// Runs the checks that come before a distribution, asks the needed confirmations and the
        /// installer password, then starts the distribution. Each failed check returns without
        /// changing anything.
        /// </summary>
        private void btnCfgDistApply_Click(object sender, EventArgs e)
        {
            // Message boxes shown inside this block are centred on the main form.
            using (new CenterWinDialog(frmMain.instance))
            {
                // Starts the model's server check. Its outcome is read through
                // IsMandatoryServerCheckFailed after the dialogs below.
                _model.ServerCheckImmediate();
                if (!ConfigurationManager.checkCableConnection())
                {
                    return;
                }
                // Without CMM support the value stays 2, and the permission branches below are
                // passed over.
                int retVal = 2; //Versione ON LINE

                string configPath = Project.Instance.getUserConfigurationPath();
                string storedInstallerPassword = Project.Instance.getProjectSettigs().installerPassword;
                if (Global.IsCallMeManagerSupportEnabled())
                {
                    if (!Global.BelbedexCloudLoggedIn)
                    {
                        MessageBox.Show(T.getText("STR_ERROR_CMM_ENABLED_BUT_NO_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // When CMM is enabled, we must look for FW on Cloud...
                    List<object> searchedVersions = new List<object>();
                    // The worker runs behind a wait window, and its Result is cast back to int;
                    // the list argument is passed to it unchanged.
                    retVal = (int)WaitWindow.Show(UrmetCloudPermissionCheckWorker, T.getText("STR_CONNECTING"), true, searchedVersions);
                }

                // 3 means the cloud could not be reached.
                if (retVal == 3)
                {
                    MessageBox.Show(T.getText("STR_NETWORK_DISCONNECTED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (retVal != 2)
                {
                    // Any value other than 2 or 3 means this installer may not make changes. 1
                    // means not the installer and any other value means installer but disabled.
                    // Both are shown as one message.
                    string str = T.getText("STR_ERROR_INSTALLER_CHANGES_FORBIDDEN") + " ";
                    if (retVal == 1)
                    {
                        str += T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_NOT_INSTALLER") + ". ";
                    }
                    else
                    {
                        str += T.getText("STR_SITE_INSTALLER_STATUS_YOU_ARE_INSTALLER_BUT_DISABLED") + ". ";
                    }
                    str += T.getText("STR_PLESE_CONTACT_BUILDING_MANAGER") + ". ";
                    // The exit flag is set before the message box and the application then exits
                    // with code -1, so the user cannot continue.
                    Global.isExiting = true;
                    MessageBox.Show(str, T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Global.Exit(-1);
                    return;
                }
                // Checked again after the wait window, so a login lost during the permission check
                // also stops the apply.
                if(Global.IsCallMeManagerSupportEnabled() && !Global.BelbedexCloudLoggedIn)
                {
                    MessageBox.Show(T.getText("STR_ERROR_CMM_ENABLED_BUT_NO_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Any avatar error without a cloud login stops the apply. With a login, the avatar
                // state is left to the post-distribution steps.
                if (ConfigurationManager.instance().checkAvatar() != ConfigurationManager.eAvatarError.eAvatarErrorNone && !Global.BelbedexCloudLoggedIn)
                {
                    MessageBox.Show(T.getText("STR_ERROR_CMM_EXPORT_IPERCLOUD_NO_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                bool apply = true;

                long[] configTimestamps;
                // Returns the system's configuration timestamp and outputs the per-device values;
                // configTimestamps[0] is compared with systemId below.
                long timestamp = Models.Instance.ModelConfiguration.getConnectedSystemConfigurationTimestamp(out configTimestamps);

                // Provo a prelevare il Site Name dal Cloud.
                if (timestamp == 0)
                {
                    // A system timestamp of 0 means a zeroed site. The site name is fetched and
                    // shown, and Cancel stops the apply.
                    Project.Instance.getProjectSettigs().siteName = ConfigurationManager.getSiteName();
                    string[] formatParameters = new string[] { Project.Instance.getProjectSettigs().siteName };
                    DialogResult dr = MessageBox.Show(T.getText("STR_WARNING_ZEROED_SITE_DISTRIBUTION", formatParameters), T.getText("STR_ATTENTION"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                    if (dr == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                // [1.7.12] Notify if config comes from another system
                if (configTimestamps.Length > 0 && Project.Instance.getProjectSettigs().systemId != configTimestamps[0])
                {
                    // The first device timestamp belongs to a different systemId. The error shows
                    // both values, and the apply is skipped while the remaining checks still run.
                    string[] formatParameters = new string[] { configTimestamps[0].ToString(),
                                                               Project.Instance.getProjectSettigs().systemId.ToString() };
                    MessageBox.Show(T.getText("STR_ERROR_SYSTEM_ID_MISMATCH", formatParameters), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    apply = false;
                }
                else
                {
                    // [2.2.13] Notify if config comes is older then the one in system.
                    if (timestamp > Project.Instance.getProjectSettigs().configTimestamp)
                    {
                        // A system configuration newer than the file needs OK to go on; any other
                        // answer skips the apply.
                        DialogResult dr = MessageBox.Show(T.getText("STR_WARNING_DISTRIBUTING_OLD_CONFIG"), T.getText("STR_WARNING"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                        if (dr != DialogResult.OK)
                        {
                            apply = false;
                        }
                    }
                }

                // The server check result is read after a 100 ms pause. If it failed, the method
                // returns before any warning or distribution.
                Thread.Sleep(100);
                if (_model.IsMandatoryServerCheckFailed)
                {
                   return;
                }

                // [2.3.35] Signal mixed UPTK
                if ((Models.Instance.ModelConfiguration.isReady && Models.Instance.ModelDiagnostic.NumDevicesUPTKMismatch > 0) ||
                    Models.Instance.ModelFirmware.GetFirmwareCheckStatus == FirmwareModel.eFirmwareCheckStatus.eMismatch)
                {
                    // Mixed UPTK versions or a firmware mismatch only produce a warning; the apply
                    // is not blocked by them.
                    MessageBox.Show(T.getText("STR_MISMATCHED_DISTRIBUTION_WARNING"), T.getText("STR_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Nothing is distributed without a selected interface, even when every check above
                // passed.
                if (apply && UPTKManager.Instance.SelectedInterface != null)
                {
                    enableAbort(true);

                    // Records whether the password was asked here, so a failed start can clear
                    // only a password that this click stored.
                    bool passwordGot = false;
                    // The password is asked only when none is stored and a configuration file is
                    // available.
                    if (Project.Instance.getProjectSettigs().installerPassword == string.Empty)
                    {
                        if (Project.Instance.getProjectSettigs().configAvailable)
                        {
                            passwordGot = true;
                            Project.Instance.getProjectSettigs().installerPassword = frmMain.instance.askInstallerPassword();
                            
                        }
                    }
                    // A false return means the distribution did not start. Progress and the end of
                    // the distribution arrive later through the model's events.
                    if (!_model.startApplyConfigurationChanges(Project.Instance.getUserConfigurationPath()))
                    {
                        MessageBox.Show(this, T.getText("STR_ERROR_DURING_CONFIG"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        enableAbort(false);
                        // Cancel is hidden and the model is told to abort, so it leaves the
                        // distribution state.
                        _model.abortDistribution();  
                        // Forgets a password entered in this click, so the next attempt asks
                        // again.
                        if (passwordGot)
                        {
                            Project.Instance.getProjectSettigs().installerPassword = string.Empty;
                        }
                    }
                }
            }
        }
        #endregion Configuration distribution operations
        #region List devices
        /// <summary>
        /// Opens a list of configured devices. The button stays disabled until that window closes,
        /// so only one such list is open at a time; the three buttons below do the same for their
        /// own filters.
        /// </summary>
        private void btnCfgDistShowDevicesConfigured_Click(object sender, EventArgs e)
        {
            frmDeviceDescriptorsList frm = new frmDeviceDescriptorsList(DiagnosticModel.eDisplayDevicesFilters.DISP_DEVICES_CONFIGURED);
            frm.Show();
            frm.WindowClosed += frmDevicesConfigured_WindowClosed;
            // The handler is attached after Show, and it re-enables this button when the list
            // window closes.
            btnCfgDistShowDevicesConfigured.Enabled = false;
        }
        void frmDevicesConfigured_WindowClosed(object sender, EventArgs e)
        {
            btnCfgDistShowDevicesConfigured.Enabled = true;
        }
        private void btnCfgDistShowDevicesNotInConfiguration_Click(object sender, EventArgs e)
        {
            frmDeviceDescriptorsList frm = new frmDeviceDescriptorsList(DiagnosticModel.eDisplayDevicesFilters.DISP_DEVICES_NOT_IN_CONFIGURATION);
            frm.Show();
            frm.WindowClosed += frmDevicesNotInConfiguration_WindowClosed;
            btnCfgDistShowDevicesNotInConfiguration.Enabled = false;
        }
        void frmDevicesNotInConfiguration_WindowClosed(object sender, EventArgs e)
        {
            btnCfgDistShowDevicesNotInConfiguration.Enabled = true;
        }
        private void btnCfgDistShowDevicesWaitingForConfiguration_Click(object sender, EventArgs e)
        {
            frmDeviceDescriptorsList frm = new frmDeviceDescriptorsList(DiagnosticModel.eDisplayDevicesFilters.DISP_DEVICES_WAITING);
            frm.Show();
            frm.WindowClosed += frmDevicesWaitingForConfiguration_WindowClosed;
            btnCfgDistShowDevicesWaitingForConfiguration.Enabled = false;
        }
        void frmDevicesWaitingForConfiguration_WindowClosed(object sender, EventArgs e)
        {
            btnCfgDistShowDevicesWaitingForConfiguration.Enabled = true;
        }
        private void btnCfgDistShowDevicesWithNewConfiguration_Click(object sender, EventArgs e)
        {
            frmDeviceDescriptorsList frm = new frmDeviceDescriptorsList(DiagnosticModel.eDisplayDevicesFilters.DISP_DEVICES_NEW_CONFIGURATION);
            frm.Show();
            frm.WindowClosed += frmDevicesWithNewConfiguration_WindowClosed;
            btnCfgDistShowDevicesWithNewConfiguration.Enabled = false;
        }
        void frmDevicesWithNewConfiguration_WindowClosed(object sender, EventArgs e)
        {
            btnCfgDistShowDevicesWithNewConfiguration.Enabled = true;
        }
        #endregion
        /// <summary>
        /// Closes the wizard if it was ever created. Any exception from Close is ignored.
        /// </summary>
        public void DisposeObjects()
        {
            try
            {
                if (_frmWiz != null)
                {
                    _frmWiz.Close();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Sets every visible text from the translation table, then hides Cancel and disables the
        /// export button until a status update decides.
        /// </summary>
        private void usrPanelConfiguration_Load(object sender, EventArgs e)
        {
            Logger.log("VPF - usrPanelConfiguration_Load START");
            clpsGroupImport.Title = T.getText("STR_IMPORT");
            clpsGroupConfiguration.Title = T.getText("STR_NORVIDOR_CONFIGURATION");
            btnCreateNewConfiguration.Text = T.getText("STR_CREATE");
            label1.Text = T.getText("STR_OR_IMPORT");
            btnImportFromSystem.Text = T.getText("STR_FROM_SYSTEM");
            btnImportFromFile.Text = T.getText("STR_FROM_FILE");
            lblConfiguration.Text = T.getText("STR_CONFIGURATION_STATUS");
            btnEdit.Text = T.getText("STR_EDIT");
            btnApply.Text = T.getText("STR_APPLY_CHANGES");
            btnCfgDistShowDevicesConfigured.Text = T.getText("STR_SHOW");
            btnCfgDistShowDevicesNotInConfiguration.Text = T.getText("STR_SHOW");
            btnCfgDistShowDevicesWaitingForConfiguration.Text = T.getText("STR_SHOW");
            btnCfgDistShowDevicesWithNewConfiguration.Text = T.getText("STR_SHOW");
            lblTimeLeftLabel.Text = T.getText("STR_ETA");
            lblTimeLeft.Text = T.getText("STR_TIME_LEFT_FOR");
            label17.Text = T.getText("STR_INVOLVED_DEVICES");
            label18.Text = T.getText("STR_CONFIGURED_DEVICES");
            label19.Text = T.getText("STR_DEVICES_WITHOUT_CONFIG");
            label20.Text = T.getText("STR_DEVICES_WAITING_FOR_CONFIG");
            label21.Text = T.getText("STR_DEVICES_WITH_NEWER_CONFIG");
            lblNLM.Text = T.getText("STR_LAST_MODIFIED_ON") + ":";
            lblCreated.Text = T.getText("STR_CREATED_ON") + ":";
            buttonAbort.Text = T.getText("STR_CANCEL");
            buttonCMMExport.Text = T.getText("STR_EXPORT_DATA_FOR_CMM");
            buttonCMMExport.Enabled = false;
            enableAbort(false);
            // Helper from the base panel, applied to this whole control.
            disableTabStop(this);
            Logger.log("VPF - usrPanelConfiguration_Load END");
        }
        /// <summary>
        /// Cancel is shown only while it can be used; its visibility and its enabled state always
        /// change together.
        /// </summary>
        private void enableAbort(bool enable)
        {
            buttonAbort.Visible = enable;
            buttonAbort.Enabled = enable;
        }
        /// <summary>
        /// Asks the model to abort; the state change comes back through ChangedStatus.
        /// </summary>
        private void buttonAbort_Click(object sender, EventArgs e)
        {
            _model.abortDistribution();
        }
        /// <summary>
        /// Each time the panel is shown, it is enabled if the application is offline or the model
        /// is ready. Only an enabled panel refreshes its buttons and alignment label here.
        /// </summary>
        private void usrPanelConfiguration_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                bool isEnabled = (Models.Instance.ModelApplication.isOfflineMode || _model.isReady);
                setEnabled(isEnabled);
                if (isEnabled)
                {
                    updateUiStatus();
                    cfgDistUpdateConfigurationStatusUi();
                }
            }
        }
        /// <summary>
        /// Ripristino della configurazione dal backup se necessario
        /// </summary>
        public void importConfigurationBackupIfNeeded()
        {
            // Called from outside this panel. When a backup exists, the user is told first and the
            // backup is then restored through importConfigurationFromBackup.
            if (Project.Instance != null && Project.Instance.isConfigurationBackupAvailable())
            {
                MessageBox.Show(T.getText("STR_BACKUP_INFO2"), T.getText("STR_ATTENTION"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                importConfigurationFromBackup();
            }
        }

        /// <summary>
        /// Positions controls from their neighbours' sizes, because translated texts change label
        /// widths. Any exception is swallowed and only the log lines remain.
        /// </summary>
        private void usrPanelConfiguration_Resize(object sender, EventArgs e)
        {
            Logger.log("VPF - Resize Start");
            try
            {
                // NO Resize while controls are hidden.
                if (clpsGroupConfiguration.Collapsed)
                {
                    return;
                }

                // Layout is suspended so the moves below are applied together at ResumeLayout.
                SuspendLayout();

                // Import (from file / system).
                Point pt = btnImportFromSystem.Location;
                Point pt2 = label13.Location;
                Point pt3 = btnImportFromFile.Location;
                // Chains the import controls left to right. With label1 at X 114 and 70 wide, From
                // system goes to 194, the slash to 194+99+5=298, and From file to 298+18+5=321.
                pt.X = label1.Location.X + label1.Width + 10;
                pt2.X = pt.X + btnImportFromSystem.Width + 5;
                pt3.X = pt2.X + label13.Width + 5;
                btnImportFromSystem.Location = pt;
                label13.Location = pt2;
                btnImportFromFile.Location = pt3;
                // The file name ends 14 px left of the Edit button, which it would cover.
                lblFilePath.Width = btnEdit.Location.X - 14 - lblFilePath.Location.X;

                // Configuration status.
                pt = lblConfiguration.Location;
                // Keeps the status caption 10 px left of its value. At X 730 with a caption 142
                // wide, it goes to 578.
                pt.X = lblConfigurationAligned.Location.X - lblConfiguration.Width - 10;
                lblConfiguration.Location = pt;

                pt = lblTimeLeft.Location;
                // Places the time-left label 10 px left of the progress bar: 229-10-75=144.
                pt.X = prgDistributionStatus.Location.X - 10 - lblTimeLeft.Width;
                lblTimeLeft.Location = pt;

                // Abort button.
                pt = buttonAbort.Location;
                // Cancel starts under Apply and stretches to 20 px from the panel's right edge.
                // With a width of 825 and X 718, it becomes 87 wide.
                pt.X = btnApply.Location.X;
                buttonAbort.Location = pt;
                buttonAbort.Width = (pnlGroupConfiguration.Width - 20) - buttonAbort.Location.X;
                // Visibility is set again here, because resizing runs independently of
                // enableAbort.
                buttonAbort.Visible = _model != null && _model.State == ConfigurationModel._States.STATE_DISTRIBUTION;
                ResumeLayout();
            }
            catch
            {

            }
            Logger.log("VPF - Resize End");
        }

        /// <summary>
        /// Asks for an output file and runs the CMM export behind a wait window, then maps the
        /// worker's result string to a message.
        /// </summary>
        private void buttonCMMExport_Click(object sender, EventArgs e)
        {
            // Without a ConfigurationManager instance the click does nothing.
            if (ConfigurationManager.instance() != null)
            {
                // Define file to save
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.OverwritePrompt = true;
                // The suggested name follows the pattern projectName-CMM-yyyyMMdd-HHmm.kxml, and
                // the dialog asks before overwriting an existing file.
                saveFileDialog1.FileName = Project.Instance.getProjectSettigs().projectName + "-CMM-"
                                            + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".kxml";
                saveFileDialog1.DefaultExt = "kxml";
                saveFileDialog1.Filter  = T.getText("STR_KXML_FILES") + " (*.kxml)|*.kxml|" +
                                          T.getText("STR_ALL_FILES") + " (*.*)|*.*";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    using (new CenterWinDialog(frmMain.instance))
                    {
                        // Generate file
                        mCMMExportFileName = saveFileDialog1.FileName;
                        // The wait window returns the worker's Result as an object, which is cast
                        // to string.
                        string response = (string)WaitWindow.Show(WorkerMethodDoCMMExport, T.getText("STR_PLEASE_WAIT"), false);
                        // Both a null result and "TIMEOUT" are reported as a timeout. Any string
                        // other than the ones tested here shows a generic error.
                        if(response == null || response.Equals("TIMEOUT"))
                        {
                            MessageBox.Show(T.getText("STR_ERROR_REQUEST_TIMEOUT"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (response.Equals("ERROR_AVATAR_NOT_VERIFIED"))
                        {
                            MessageBox.Show(T.getText("STR_ERROR_CMM_EXPORT_IPERCLOUD_NOT_VERIFIED"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (response.Equals("ERROR_AVATAR_NO_CLOUD"))
                        {
                            MessageBox.Show(T.getText("STR_ERROR_CMM_EXPORT_IPERCLOUD_NO_CLOUD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (response.Equals("OK"))
                        {
                            MessageBox.Show(T.getText("STR_OPERATION_COMPLETED"), T.getText("STR_SUCCESS"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(T.getText("STR_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds and writes the CMM export in three stages, at 30, 60 and 90 percent, with a
        /// one-second pause before each. Result becomes "OK" only if every stage succeeds.
        /// </summary>
        private void WorkerMethodDoCMMExport(object sender, WaitWindowEventArgs e)
        {
            // Stays "ERROR" if a step fails or checkAvatar returns an error other than the two
            // mapped below.
            e.Result = "ERROR";
            WaitWindow.Instance.setText(T.getText("STR_RETRIEVING_SITE_STRUCTURE") + "...");
            WaitWindow.Instance.setProgress(30);
            Thread.Sleep(1000);
            // A failed initialization leaves "ERROR" and skips the avatar check.
            if (ConfigurationManager.instance().initCMMDataFile())
            {
                ConfigurationManager.eAvatarError avatarError = ConfigurationManager.instance().checkAvatar();
                // Only without an avatar error does the export go on to read the alive devices.
                if(avatarError == ConfigurationManager.eAvatarError.eAvatarErrorNone)
                {
                    WaitWindow.Instance.setText(T.getText("STR_CHECKING_ALIVE_DEVICES") + "...");
                    WaitWindow.Instance.setProgress(60);
                    Thread.Sleep(1000);
                    // Unlike the post-distribution update, this passes true; the next stage runs
                    // only if the update succeeds.
                    if (ConfigurationManager.instance().updateCMMData(Models.Instance.ModelDiagnostic.ListAliveMacAddresses, true))
                    {
                        WaitWindow.Instance.setText(T.getText("STR_WRITING_FILE") + "...");
                        WaitWindow.Instance.setProgress(90);
                        Thread.Sleep(1000);
                        // Writes to the path that buttonCMMExport_Click stored before starting
                        // this worker.
                        if (ConfigurationManager.instance().flushCMMDataFile(mCMMExportFileName, false))
                        {
                            e.Result = "OK";
                        }
                    }
                }
                else if (avatarError == ConfigurationManager.eAvatarError.eAvatarErrorNotVerified)
                {
                    e.Result = "ERROR_AVATAR_NOT_VERIFIED";
                }
                else if (avatarError == ConfigurationManager.eAvatarError.eAvatarErrorNoCloud)
                {
                    e.Result = "ERROR_AVATAR_NO_CLOUD";
                }
            }
        }
    }
}
