// Test helper: LauncherDriver.exe <configuration file> <password>...
// Runs ConfiguratorLauncher's Main with the file. Each time the password prompt opens it types the
// next password and presses OK; when none is left it presses Cancel. Every message box is written
// to stdout as "MESSAGE <caption>: <text>" and closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Queue<string> passwords = new Queue<string>(args.Skip(1));
        HashSet<Form> handled = new HashSet<Form>();
        Thread watcher = new Thread(() =>
        {
            while (true)
            {
                Thread.Sleep(200);
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                handled.RemoveWhere(f => !forms.Contains(f) || !f.Visible);
                foreach (Form f in forms.Where(f => f.Visible && f.IsHandleCreated && !handled.Contains(f)))
                {
                    handled.Add(f);
                    f.BeginInvoke(new Action(() => answer(f, passwords)));
                }
            }
        });
        watcher.IsBackground = true;
        watcher.Start();
        Assembly.Load("ConfiguratorLauncher").EntryPoint.Invoke(null, new object[] { new string[] { args[0] } });
    }

    static void answer(Form f, Queue<string> passwords)
    {
        if (f is ZalneTro.frmStyledInputBox)
        {
            if (passwords.Count == 0)
            {
                f.DialogResult = DialogResult.Cancel;
                return;
            }
            f.Controls.OfType<TextBox>().First().Text = passwords.Dequeue();
            ((Button)f.AcceptButton).PerformClick();
        }
        else
        {
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Console.WriteLine("MESSAGE " + f.Text + ": " + (text != null ? text.GetValue(f) : ""));
            f.DialogResult = DialogResult.OK;
        }
    }
}
