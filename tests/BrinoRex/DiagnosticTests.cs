using System;
using System.Data;
using System.Linq;
using BrinoRex;
using USharpShared;
using Xunit;

namespace Tests.BrinoRex
{
    /// <summary>
    /// The site online with its project and the diagnostics running, as after Connect (the main window
    /// starts them when the devices are enumerated).
    /// </summary>
    internal static class DiagnosticSite
    {
        public const string PANEL = "02:00:00:00:00:11";
        public const string DECODER = "02:00:00:00:00:13";

        public static DiagnosticModel Start()
        {
            MainWindowFixture.Site();
            DiagnosticModel diag = Models.Instance.ModelDiagnostic;
            Assert.True(MainWindowFixture.PumpUntil(() => diag.IsStarted, 30), "the diagnostics did not start");
            return diag;
        }

        /// <summary>Every row of the table (internal to BrinoRex: the CSV export reads it).</summary>
        public static DataRowCollection AllRows(DiagnosticModel diag)
        {
            return (DataRowCollection)typeof(DiagnosticModel).GetMethod("getAllRows", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(diag, null);
        }

        public static DataRow Row(DiagnosticModel diag, string mac)
        {
            return AllRows(diag).Cast<DataRow>().FirstOrDefault(r => (string)r[DiagnosticModel.COL_DEVICE_MAC] == mac);
        }

        /// <summary>The device's uptime as its DateTimeNotify tells it.</summary>
        public static long Uptime(DiagnosticModel diag, string mac)
        {
            DiagnosticDateTimeInfo info = null;
            DiagnosticModel.DateTimeReceivedHandler h = (s, ok, i) => { if (ok) info = i; };
            diag.DateTimeReceived += h;
            try
            {
                Assert.True(diag.StdIntGetDateTime(mac));
                Assert.True(MainWindowFixture.PumpUntil(() => info != null, 10));
            }
            finally
            {
                diag.DateTimeReceived -= h;
            }
            Assert.Equal(mac, info.MACAddress);
            return info.uptimeInInSeconds;
        }
    }

    [Collection("Uptk")]
    public class DiagnosticTests
    {
        private readonly DiagnosticModel mDiag = DiagnosticSite.Start();

        [Fact]
        public void TheTableListsTheSiteAndFollowsSearchFilterAndSort()
        {
            mDiag.filterData(0);       // "All", as the panel starts
            Assert.Equal(3, DiagnosticSite.AllRows(mDiag).Count);
            DataRow decoder = DiagnosticSite.Row(mDiag, DiagnosticSite.DECODER);
            Assert.Equal("1060.84", decoder[DiagnosticModel.COL_DEVICE_TYPE]);
            Assert.Equal(T.getText("STR_YES"), decoder[DiagnosticModel.COL_DEVICE_ALIVE]);

            // The search matches names and MACs, without case.
            mDiag.filterData("DECOD");
            Assert.Equal(DiagnosticSite.DECODER, mDiag.getDiagnosticDataSource().Rows.Cast<DataRow>().Single()[DiagnosticModel.COL_DEVICE_MAC]);
            mDiag.filterDataOff();
            // "Working" needs alive, aligned, configured devices of the project's own system; "Broken" shows the rest.
            mDiag.filterData(2);
            Assert.Equal(3, mDiag.getDiagnosticDataSource().Rows.Count);
            mDiag.filterData(1);
            Assert.Equal(0, mDiag.getDiagnosticDataSource().Rows.Count);
            mDiag.filterData(0);

            // The first click on a column sorts ascending, the next descending.
            string col = DiagnosticSite.AllRows(mDiag)[0].Table.Columns[DiagnosticModel.COL_DEVICE_NAME].ColumnName;
            mDiag.sortColumn(col, DiagnosticModel.COL_DEVICE_NAME);
            Assert.Equal("Apartment 1", mDiag.getDiagnosticDataSource().Rows[0][DiagnosticModel.COL_DEVICE_NAME]);
            mDiag.sortColumn(col, DiagnosticModel.COL_DEVICE_NAME);
            Assert.Equal("Entrance panel", mDiag.getDiagnosticDataSource().Rows[0][DiagnosticModel.COL_DEVICE_NAME]);
            // One page: paging stays on it.
            mDiag.pageDown();
            Assert.Equal(0, mDiag.getCurrentpage());
        }

        [Fact]
        public void PingIsAnsweredByTheDeviceAndTimesOutOnAWrongAddress()
        {
            bool? timedOut = null;
            DiagnosticModel.PingResultHandler h = (s, t, mac) => timedOut = t;
            mDiag.PingResultReady += h;
            try
            {
                Assert.True(mDiag.StdIntPingDevice(DiagnosticSite.DECODER, "127.0.0.13", 10000));
                Assert.True(MainWindowFixture.PumpUntil(() => timedOut != null, 10));
                Assert.False(timedOut.Value);

                timedOut = null;
                Assert.True(mDiag.StdIntPingDevice(DiagnosticSite.DECODER, "127.0.0.99", 10000));
                Assert.True(MainWindowFixture.PumpUntil(() => timedOut != null, 10));
                Assert.True(timedOut.Value);
            }
            finally
            {
                mDiag.PingResultReady -= h;
            }
        }

        [Fact]
        public void ARebootRestartsTheDeviceUptime()
        {
            System.Threading.Thread.Sleep(2000);
            long before = DiagnosticSite.Uptime(mDiag, DiagnosticSite.PANEL);
            Assert.True(mDiag.StdIntRebootDevice(DiagnosticSite.PANEL));
            Assert.True(DiagnosticSite.Uptime(mDiag, DiagnosticSite.PANEL) < before);
        }

        [Fact]
        public void InternetCheckAndUpsInfoComeBackAsNotifications()
        {
            bool? connected = null, ups = null;
            DiagnosticModel.CheckInternetConnectionResultHandler hi = (s, c, mac) => connected = c;
            DiagnosticModel.GetUPSStatusResultHandler hu = (s, ok, info) => ups = ok;
            mDiag.CheckInternetConnectionResultReady += hi;
            mDiag.GetUPSStatusResultReady += hu;
            try
            {
                // The stand-in's devices have no internet link and the decoder has no UPS.
                Assert.True(mDiag.StdIntCheckInternetConnection(DiagnosticSite.DECODER));
                Assert.True(mDiag.StdIntGetUPSStatus(DiagnosticSite.DECODER));
                Assert.True(MainWindowFixture.PumpUntil(() => connected != null && ups != null, 10));
                Assert.False(connected.Value);
                Assert.False(ups.Value);
            }
            finally
            {
                mDiag.CheckInternetConnectionResultReady -= hi;
                mDiag.GetUPSStatusResultReady -= hu;
            }
        }

        [Fact]
        public void CommandsToAnUnknownDeviceFail()
        {
            const string unknown = "02:00:00:00:00:99";
            // The device answers "ko": the reset is not sent.
            Assert.False(mDiag.StdIntFactoryReset(unknown));
            Assert.False(mDiag.StdIntGetDateTime(unknown));
            // The erase is tried three times, then the error code is shown.
            Assert.True(mDiag.doEraseConfig(unknown, true) < 0);
            string details;
            Assert.False(mDiag.GetAutotestFailureReason(unknown, out details));
            Assert.True(mDiag.GetAutotestFailureReason(DiagnosticSite.DECODER, out details));
        }
    }
}
