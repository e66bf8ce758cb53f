using System.Linq;
using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// A warning that stays open while the program goes on, until the user presses OK or a later
    /// call closes it (CloseWarning, for example when the condition warned about has gone).
    /// </summary>
    public class CloseableErrorMessageBox
    {
        private static frmWarning mWarning;

        public static void ShowWarning(IWin32Window owner, string caption, string text)
        {
            frmWarning warning = new frmWarning(caption, text);
            mWarning = warning;
            warning.FormClosed += (s, e) => { if (mWarning == warning) mWarning = null; };
            warning.Show(owner);
            // A dialog open already (a login, a password) stays in front: the user answers it meanwhile.
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (dialog != null)
                dialog.BringToFront();
        }

        public static void CloseWarning()
        {
            frmWarning warning = mWarning;
            if (warning == null)
                return;
            if (warning.InvokeRequired)
                warning.BeginInvoke((MethodInvoker)warning.Close);
            else
                warning.Close();
        }
    }
}
