using System.Linq;
using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// A warning that a later call can close: ShowWarning returns when the user presses OK or
    /// CloseWarning is called (for example when the condition warned about has gone). Meanwhile the
    /// windows stay usable: the warning is not modal, the window's loop runs under it.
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
            while (!warning.IsDisposed && warning.Visible)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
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
