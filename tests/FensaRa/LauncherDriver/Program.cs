// Test helper: LauncherDriver.exe <configuration file> <password>...
// Runs ConfiguratorLauncher's Main with the file (key=value arguments: IITLauncher's Main with them; the others
// are the passwords). Each time a password prompt opens it types the next password and presses OK (a refusal is
// written as "REFUSED <caption>: <labels>"); when none is left it presses Cancel. Every message box is written
// to stdout as "MESSAGE <caption>: <text>" and its default button pressed. IITLauncher's window, its buttons
// shown (no box): Ctrl+Alt held, three clicks on its welcome label, closed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        bool iit = args[0].Contains("=");
        Queue<string> passwords = new Queue<string>(iit ? args.Where(a => !a.Contains("=")) : args.Skip(1));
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
                foreach (Form f in forms.Where(f => f.Visible && f.IsHandleCreated && !handled.Contains(f) && (f.GetType().Name != "FormIntro" || forms.Length == 1 && !f.Controls.Find("labelStatus", false)[0].Visible)))
                {
                    handled.Add(f);
                    f.BeginInvoke(new Action(() => answer(f, passwords)));
                }
            }
        });
        watcher.IsBackground = true;
        watcher.Start();
        Assembly.Load(iit ? "IITLauncher" : "ConfiguratorLauncher").EntryPoint.Invoke(null, new object[] { iit ? args : new string[] { args[0] } });
    }

    static void answer(Form f, Queue<string> passwords)
    {
        if (f.GetType().Name == "FormIntro")
        {
            Control welcome = f.Controls.Find("label1", true)[0];
            // X key events, as the program reads them.
            Process.Start("xdotool", "keydown --window " + welcome.Handle + " ctrl alt").WaitForExit();
            while (Control.ModifierKeys != (Keys.Control | Keys.Alt))
                Application.DoEvents();
            for (int i = 0; i < 3; i++)
                welcome.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(welcome, new object[] { EventArgs.Empty });
            f.Close();
        }
        else if (f.Controls.OfType<TextBox>().Any())
        {
            if (passwords.Count == 0)
            {
                f.DialogResult = DialogResult.Cancel;
                return;
            }
            f.Controls.OfType<TextBox>().First().Text = passwords.Dequeue();
            ((Button)f.AcceptButton).PerformClick();
            if (f.DialogResult == DialogResult.None)
            {
                Console.WriteLine("REFUSED " + f.Text + ": " + string.Join(" ", f.Controls.OfType<Label>().Select(l => l.Text)));
                f.DialogResult = DialogResult.Cancel;
            }
        }
        else
        {
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Console.WriteLine("MESSAGE " + f.Text + ": " + (text != null ? text.GetValue(f) : ""));
            ((Button)f.AcceptButton).PerformClick();
        }
    }
}
