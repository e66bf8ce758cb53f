using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrinoRex;
using UPTK_Extension;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    [Collection("Uptk")]
    public class DateTimeTests : IDisposable
    {
        private readonly DateTimeModel mModel;

        public DateTimeTests()
        {
            DiagnosticSite.Start();
            mModel = Models.Instance.ModelDateTime;
        }

        /// <summary>The site's clock back on the PC's when a Set failed (a later silent read would warn).</summary>
        public void Dispose()
        {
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

        [Fact]
        public void TheSystemTimeIsReadAndTheDevicesTakeThePcTime()
        {
            // The site's clock five minutes behind the PC's: the Set gives it the PC's time.
            StubSetClockOffset(-300);
            MainWindowFixture.AsUser(() => click("btnDateTimeSet_Click"), onForm: yes);

            click("btnDateTimeReceive_Click");
            Assert.True(mModel.RxDateTime);
            // The read ends when the system's date comes back.
            Assert.True(MainWindowFixture.PumpUntil(() => !mModel.RxDateTime, 10));
            Assert.False(mModel.OperationCompletedWithError);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            Assert.InRange(mModel.SystemTime.Epoch - now, -5, 5);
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
            frmMain main = frmMain.instance;
            int warnings = 0;
            // The site's clock five minutes behind the PC's.
            StubSetClockOffset(-300);
            MainWindowFixture.AsUser(() =>
            {
                // A read the program asked before (its diagnostics start at each enumeration) comes back first;
                // one it asks now may warn already.
                MainWindowFixture.PumpUntil(() => false, 2);
                // The diagnostics start, whose read is silent.
                Models.Instance.ModelDiagnostic.start();
                // The aligned read closes the warning; the panel is shown then, and the read the warning asks for
                // after it comes back aligned: no second warning.
                Assert.True(MainWindowFixture.PumpUntil(() => warnings > 0 && !Application.OpenForms.OfType<frmWarning>().Any(), 30));
                MainWindowFixture.PumpUntil(() => false, 2);
            }, onForm: f =>
            {
                if (yes(f))
                    return true;
                if (!(f is frmWarning))
                    return false;
                // A second warning: the Set did not take. The clock put back, the read closes it and the test ends.
                if (warnings++ > 0)
                    StubSetClockOffset(0);
                // The user sets the date on the Date/Time panel, then reads it there, the warning open.
                f.BeginInvoke((MethodInvoker)(() =>
                {
                    click("btnDateTimeSet_Click");
                    click("btnDateTimeReceive_Click");
                }));
                return true;
            });
            Assert.Equal("STR_DATE_TIME", shown(main));
            Assert.Equal(1, warnings);
        }
    }
}
