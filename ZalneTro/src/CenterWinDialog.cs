using System;
using System.Windows.Forms;

namespace ZalneTro
{
    /// <summary>
    /// Wraps a dialog opened by the owner: using (new CenterWinDialog(this)) { MessageBox.Show(...) }.
    /// Centring the next dialog over the owner needs Win32 window hooks; here the dialogs keep
    /// the position the toolkit gives them, so nothing is done.
    /// </summary>
    public class CenterWinDialog : IDisposable
    {
        public CenterWinDialog(Form owner)
        {
        }

        public void Dispose()
        {
        }
    }
}
