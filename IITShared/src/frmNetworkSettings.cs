/*
 * Shows a dialog that compares five network settings, as stored in the configuration and as found
 * on the adapter, with a pass or fail icon for each row. The constructor takes a
 * systemSettingsInfo holding both sets of values and per-row flags, plus a
 * ConfigurationManagerLite used to redo the check. Load fills the captions and calls refreshUI.
 * Both buttons rebuild mInfo through checkConsistency before redrawing. However the form closes,
 * its DialogResult ends as OK when the latest mInfo is valid and Cancel otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalneTro;
using USharpShared;

namespace IITShared
{
    public partial class frmNetworkSettings : Form
    {
        #region Private
        /// <summary>
        /// Latest check result; each rerun replaces it, and refreshUI and setResultValue read
        /// whichever object it holds at that moment.
        /// </summary>
        private systemSettingsInfo mInfo;
        private ConfigurationManagerLite mConfigManager;
        #endregion

        #region Constructor
        public frmNetworkSettings(systemSettingsInfo info, ConfigurationManagerLite configManager)
        {
            mInfo = info;
            mConfigManager = configManager;
            InitializeComponent();
        }
        #endregion
        #region Event
        private void frmNetworkSettings_Load(object sender, EventArgs e)
        {
            this.Text = T.getText("STR_NETWORK_SETTINGS_MISMATCH", new string[] { mInfo.AdapterMAC });
            lbl01.Text = T.getText("STR_IP_ADDRESSING");
            lbl02.Text = T.getText("STR_IP_ADDRESS");
            lbl03.Text = T.getText("STR_NETMASK");
            lbl04.Text = T.getText("STR_DEFAULT_GATEWAY");
            lbl05.Text = T.getText("STR_DNS");
            lblDescription.Text = T.getText("STR_NETWORK_SETTINGS_INFO");            
            lblTitleConfiguration.Text = T.getText("STR_CONFIGURATION");
            lblTitleAdapter.Text = T.getText("STR_NETWORK_ADAPTER");            
            btnCheckAgain.Text = T.getText("STR_RUN_CHECKS_AGAIN");
            btnContinue.Text = T.getText("STR_CONTINUE");
            // Hides the styled input box, when one exists, while this dialog is shown.
            if (frmStyledInputBox.instance != null)
            {
                frmStyledInputBox.instance.HideMe();
            }
            refreshUI();
        }

        /// <summary>
        /// Indexes 0 to 4 of cfgSettings, nwkSettings and isOk map to addressing, address, netmask,
        /// gateway and DNS, so each array needs at least five entries.
        /// </summary>
        private void refreshUI()
        {
            lblCfgIPAddressing.Text = mInfo.cfgSettings[0];
            lblCfgIPAddress.Text = mInfo.cfgSettings[1];
            lblCfgNetmask.Text = mInfo.cfgSettings[2];
            lblCfgGateway.Text = mInfo.cfgSettings[3];
            lblCfgDNS.Text = mInfo.cfgSettings[4];
            lblEthIPAddressing.Text = mInfo.nwkSettings[0];
            lblEthIPAddress.Text = mInfo.nwkSettings[1];
            lblEthNetmask.Text = mInfo.nwkSettings[2];
            lblEthGateway.Text = mInfo.nwkSettings[3];
            lblEthDNS.Text = mInfo.nwkSettings[4];
            // Every icon is reset to ok first, so a row that failed an earlier check but now
            // passes shows ok after a rerun.
            pb01.Image = IITShared.Properties.Resources.ok;
            pb02.Image = IITShared.Properties.Resources.ok;
            pb03.Image = IITShared.Properties.Resources.ok;
            pb04.Image = IITShared.Properties.Resources.ok;
            pb05.Image = IITShared.Properties.Resources.ok;
            if(mInfo.isOk[0] == false)
            {
                pb01.Image = IITShared.Properties.Resources.ko;
            }
            if(mInfo.isOk[1] == false)
            {
                pb02.Image = IITShared.Properties.Resources.ko;
            }
            if (mInfo.isOk[2] == false)
            {
                pb03.Image = IITShared.Properties.Resources.ko;
            }
            if (mInfo.isOk[3] == false)
            {
                pb04.Image = IITShared.Properties.Resources.ko;
            }
            if (mInfo.isOk[4] == false)
            {
                pb05.Image = IITShared.Properties.Resources.ko;
            }
        }

        /// <summary>
        /// Only the validity reported by isValid decides the result, not which button was pressed.
        /// </summary>
        private void setResultValue()
        {
            if (mInfo.isValid())
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }
        private void btnCheckAgain_Click(object sender, EventArgs e)
        {
            // checkConsistency writes a fresh result into mInfo through its out parameter, and the
            // previous object is dropped.
            mConfigManager.getSystemSettingsFromConfiguration().checkConsistency(out mInfo);
            refreshUI();
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            mConfigManager.getSystemSettingsFromConfiguration().checkConsistency(out mInfo);
            refreshUI();
            setResultValue();
            this.Close();
        }

        /// <summary>
        /// Runs on every close, including the window's close box, so the result still follows the
        /// last check; after Continue it sets the same value again.
        /// </summary>
        private void frmNetworkSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            setResultValue();
        }
        #endregion
    }
}
