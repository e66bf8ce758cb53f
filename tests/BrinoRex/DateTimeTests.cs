using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrinoRex;
using FensaRa.Uptk;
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

        [Fact]
        public void AStartReadMoreThanAMinuteOffWarnsAndShowsTheDateTimePanel()
        {
            frmMain main = frmMain.instance;
            int warnings = 0;
            using (Timer user = new Timer { Interval = 100 })
            {
                // Plays the user: closes the warning.
                user.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is frmWarning).ToList())
                    {
                        warnings++;
                        f.Close();
                    }
                };
                user.Start();

                // The silent read the diagnostics start makes; the system answers 5 minutes behind.
                Assert.True(mModel.startRxDateTime(true));
                DateTime site = DateTime.Now.AddMinutes(-5);
                UPTK_Extension_Wrapper.IPSStandardMessage msg = new UPTK_Extension_Wrapper.IPSStandardMessage();
                msg.messageType = 2;
                msg.component = "DATETIME_SYNC_STANDARD_INTERFACE";
                msg.command = "DATERECEIVED";
                msg.parameter = site.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "|0|" +
                    (long)(site.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds + "|" + site.ToString("yyyy-MM-dd HH:mm:ss");
                UPTKManager.Instance.StdIntPublisher.publish(msg.component, msg);

                Assert.True(MainWindowFixture.PumpUntil(() => warnings > 0 && shown(main) == "STR_DATE_TIME", 15));
                // Let the new read the warning asks for come back aligned: no second warning.
                MainWindowFixture.PumpUntil(() => false, 2);
            }
            Assert.Equal(1, warnings);
        }
    }
}
