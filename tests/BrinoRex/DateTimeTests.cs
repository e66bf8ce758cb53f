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
    public class DateTimeTests
    {
        private readonly DateTimeModel mModel;

        public DateTimeTests()
        {
            DiagnosticSite.Start();
            mModel = Models.Instance.ModelDateTime;
        }

        [Fact]
        public void TheSystemTimeIsReadAndTheDevicesTakeThePcTime()
        {
            Assert.True(mModel.sendSetDateCommand());

            Assert.True(mModel.startRxDateTime(false));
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
                // The silent read the diagnostics start makes.
                Assert.True(mModel.startRxDateTime(true));
                Assert.True(MainWindowFixture.PumpUntil(() => warnings > 0 && shown(main) == "STR_DATE_TIME", 15));
                // The read the warning asks for comes back aligned; the user closes it: no second warning.
                MainWindowFixture.PumpUntil(() => false, 2);
                Application.OpenForms.OfType<frmWarning>().Single().Close();
                MainWindowFixture.PumpUntil(() => false, 2);
            }, onForm: f =>
            {
                // The user sets the date on the Date/Time panel, the warning open.
                if (!(f is frmWarning) || shown(main) != "STR_DATE_TIME")
                    return false;
                warnings++;
                f.BeginInvoke((MethodInvoker)(() => mModel.sendSetDateCommand()));
                return true;
            });
            Assert.Equal(1, warnings);
        }
    }
}
