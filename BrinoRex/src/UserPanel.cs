using System.Drawing;
using System.Windows.Forms;

namespace BrinoRex
{
    /// <summary>
    /// Base of the five panels frmMain hosts. setEnabled(false) covers the panel with a label that
    /// shows mNotEnabledText and disables the controls under it; setEnabled(true) removes it.
    /// </summary>
    public class UserPanel : UserControl
    {
        protected bool mEnabled = true;
        protected string mNotEnabledText = "";
        protected Label mLblNotEnabled;

        public UserPanel()
        {
            mLblNotEnabled = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Visible = false,
                Font = Global.FONT_DOSIS_12
            };
        }

        protected void setEnabled(bool enabled)
        {
            mEnabled = enabled;
            if (!Controls.Contains(mLblNotEnabled))
                Controls.Add(mLblNotEnabled);
            foreach (Control c in Controls)
            {
                if (c != mLblNotEnabled)
                    c.Enabled = enabled;
            }
            mLblNotEnabled.Text = mNotEnabledText;
            mLblNotEnabled.Visible = !enabled;
            if (!enabled)
                mLblNotEnabled.BringToFront();
        }

        protected void disableTabStop(Control c)
        {
            c.TabStop = false;
            foreach (Control child in c.Controls)
                disableTabStop(child);
        }
    }

    /// <summary>
    /// What frmMain asks of every panel when it closes.
    /// </summary>
    public interface PanelBase
    {
        void DisposeObjects();
    }

    /// <summary>
    /// Marks a model (SecurityModel names it); no member is asked of it.
    /// </summary>
    public interface ModelBase
    {
    }
}
