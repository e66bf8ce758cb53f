using System.Windows.Forms;
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// A modal warning that a later call can close: ShowWarning blocks until the user presses OK
    /// or CloseWarning is called (for example when the condition warned about has gone).
    /// </summary>
    public class CloseableErrorMessageBox
    {
        private static frmWarning mWarning;

        public static void ShowWarning(IWin32Window owner, string caption, string text)
        {
            using (frmWarning warning = new frmWarning(caption, text))
            {
                mWarning = warning;
                warning.ShowDialog(owner);
                mWarning = null;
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
