using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BrinoRex;
using UPTK_Extension;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    [Collection("Uptk")]
    public class DateTimeTests : IDisposable
    {
        /// <summary>The site's clock back on the PC's when a Set failed (a later silent read would warn).</summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UPTK_STUB_CLOCK_OFFSET", null);
            StubSetClockOffset(0);
        }

        /// <summary>A button of the Date/Time panel, as the user clicks it.</summary>
        private static void click(string handler)
        {
            MainWindowFixture.Click(MainWindowFixture.Field<usrPanelDateTime>(frmMain.instance, "pnlDateTime"), handler);
        }

        /// <summary>The user answers Yes to a question box (true: it was one).</summary>
        private static bool yes(Form f)
        {
            Button b = MainWindowFixture.All(f).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == "Yes");
            if (b != null)
                f.BeginInvoke((MethodInvoker)b.PerformClick);
            return b != null;
        }

        /// <summary>The panel the main window shows: its button on the left is the highlighted one.</summary>
        private static string shown(frmMain main)
        {
            var buttons = (List<Button>)typeof(frmMain).GetField("mNavButtons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
            Button b = buttons.FirstOrDefault(x => x.BackColor == System.Drawing.Color.FromArgb(0, 120, 190));
            return b == null ? null : b.Text == T.getText("STR_DATE_TIME") ? "STR_DATE_TIME" : b.Text;
        }

        [System.Runtime.InteropServices.DllImport(UPTK_Extension_Wrapper.libRSPlay)]
        private static extern void StubSetClockOffset(long seconds);

        [Fact]
        public void AStartReadMoreThanAMinuteOffWarnsAndShowsTheDateTimePanel()
        {
            DateTimeModel model = Models.Instance.ModelDateTime;
            // A start of the program (not logged in: the login is forced) on a new PC (no cloud region stored: the login form
            // detects it before it shows) and a site whose clock is five minutes behind the PC's: the diagnostics the start
            // runs read it silently and warn meanwhile; the login and the password go on.
            Environment.SetEnvironmentVariable("UPTK_STUB_CLOCK_OFFSET", "-300");
            string settings = MainWindowFixture.Field<string>(SharedGlobal.SettingsManager, "mFile");
            if (File.Exists(settings))
            {
                XElement stored = XElement.Load(settings);
                stored.Elements().Where(e => (string)e.Attribute("key") == "cloudRegion").Remove();
                stored.Save(settings);
            }
            bool warned = false;
            MainWindowFixture.Connect(f =>
            {
                if (!(f is global::FendaTia.FormLogin))
                    return false;
                // Its detection (the user reads its box) lasts until the warning is open.
                f.BeginInvoke((MethodInvoker)(() => warned = MainWindowFixture.PumpUntil(frmWarning.isVisible, 30)));
                // Once the form shows, the user logs in with the mouse: LOGIN is under the warning unless the form is in front.
                f.Shown += (s, e) => f.BeginInvoke((MethodInvoker)(() =>
                {
                    MainWindowFixture.Field<TextBox>(f, "loginPanel_textBoxLogin").Text = MainWindowFixture.INSTALLER;
                    MainWindowFixture.Field<TextBox>(f, "loginPanel_textBoxPassword").Text = global::Tests.FendaTia.CloudStandIn.PASSWORD;
                    Control login = MainWindowFixture.Field<Control>(f, "btnLogin");
                    MainWindowFixture.PumpUntil(() => login.Enabled, 5);
                    System.Drawing.Point at = login.PointToScreen(new System.Drawing.Point(login.Width / 2, login.Height / 2));
                    System.Diagnostics.Process.Start("xdotool", "mousemove " + at.X + " " + at.Y + " click 1").WaitForExit();
                }));
                return true;
            });
            Assert.True(warned, "no warning while the login was asked");
            Assert.True(MainWindowFixture.PumpUntil(() => Application.OpenForms.OfType<frmWarning>().Count() == 1, 5));
            // The user sets the date, the warning open: the read after it, aligned, closes it under the "date set" box.
            bool closed = false;
            MainWindowFixture.AsUser(() => click("btnDateTimeSet_Click"), onForm: f =>
            {
                if (!yes(f) && f.GetType().Name == "MessageBoxForm")
                    f.BeginInvoke((MethodInvoker)(() =>
                    {
                        closed = MainWindowFixture.PumpUntil(() => !frmWarning.isVisible(), 10);
                        f.Close();
                    }));
                return true;
            });
            Assert.True(closed, "the read after the Set did not close the warning");
            // The user reads the date: the PC's. No second warning, the Date/Time panel shown.
            click("btnDateTimeReceive_Click");
            Assert.True(MainWindowFixture.PumpUntil(() => !model.RxDateTime, 10));
            Assert.False(model.OperationCompletedWithError);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            Assert.InRange(model.SystemTime.Epoch - now, -5, 5);
            Assert.False(frmWarning.isVisible());
            Assert.Equal("STR_DATE_TIME", shown(frmMain.instance));
        }
    }
}
