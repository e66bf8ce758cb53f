using System.Linq;
using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// A warning that a later call can close: ShowWarning returns at once and runs closed when the user
    /// presses OK or CloseWarning is called (for example when the condition warned about has gone).
    /// Meanwhile the windows stay usable: the warning is not modal and no dialog waits for it.
    /// </summary>
    public class CloseableErrorMessageBox
    {
        private static frmWarning mWarning;

        public static void ShowWarning(IWin32Window owner, string caption, string text, MethodInvoker closed)
        {
            frmWarning warning = new frmWarning(caption, text);
            mWarning = warning;
            // OK (Close) and CloseWarning both dispose it.
            warning.Disposed += (s, e) => { if (mWarning == warning) { mWarning = null; closed(); } };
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
            // Disposed, not closed: Mono ignores Close() while another modal form (a message box) is up.
            if (warning.InvokeRequired)
                warning.BeginInvoke((MethodInvoker)warning.Dispose);
            else
                warning.Dispose();
        }
    }
}
