using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using FendaTia.BelbedexHttp;
using Xunit;

namespace Tests.FendaTia
{
    /// <summary>
    /// The cloud stand-in (stubs/cloud/cloud_server.py) with the users of the seed below, started once per
    /// test process; it stops when the process ends (its input closes). The client is static: the tests of
    /// the "Cloud" collection start with Connect (a fresh client, logged out).
    /// </summary>
    public class CloudStandIn
    {
        public const string PASSWORD = "secret-1";
        // An installer's profile as the login requires it: complete, GDPR statements answered.
        private const string COMPLETE = @"""prof_category"": ""installer"", ""language"": ""en"", ""business_name"": ""Installations"", ""fiscalCode"": ""X1"", ""cellphone"": ""1"",
   ""phoneNumber"": ""2"", ""address"": ""Via 1"", ""city"": ""Torino"", ""province"": ""TO"", ""zip_code"": ""10100"", ""auth_email"": ""1"",
   ""stm_list"": [{""STM_ID"": ""1"", ""is_applyed"": ""1""}, {""STM_ID"": ""2"", ""is_applyed"": ""-1""}]";
        private const string SEED = @"{""users"": [
  {""email"": ""installer@test.localhost"", ""password"": ""secret-1"", ""name"": ""Ina"", ""surname"": ""Staller"", " + COMPLETE + @"},
  {""email"": ""fresh@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""gdpr@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""profile@localhost"", ""password"": ""secret-1"", ""language"": ""en"", ""city"": ""Torino""},
  {""email"": ""inactive@localhost"", ""password"": ""secret-1"", ""active"": false},
  {""email"": ""complete@test.localhost"", ""password"": ""secret-1"", ""name"": ""Co"", ""surname"": ""Mplete"", " + COMPLETE + @"},
  {""email"": ""history@localhost"", ""password"": ""secret-1"", ""prof_category"": ""installer"", ""language"": ""en""},
  {""email"": ""verified@test.localhost"", ""password"": ""secret-1"", ""prof_category_validated"": ""1"", " + COMPLETE + @"}],
 ""preactivation_history"": {""history@localhost"": [
  {""SKU_SERIAL_NUMBER"": ""AAAA-0001"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-01 10:00:00""},
  {""SKU_SERIAL_NUMBER"": ""AAAA-0002"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-02 10:00:00""},
  {""SKU_SERIAL_NUMBER"": ""AAAA-0003"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-03 10:00:00""}]}}";

        private static Process sServer;
        private static string sHost;

        public string Host { get { return sHost; } }

        public CloudStandIn()
        {
            if (sServer != null && !sServer.HasExited)
                return;
            string dir = Path.GetDirectoryName(typeof(CloudStandIn).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "cloud", "cloud_server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));

            string seed = Path.Combine(Path.GetTempPath(), "cloud-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(seed, SEED);
            Environment.SetEnvironmentVariable("CLOUD_UPDATEFILES_DIR", seed + ".updatefiles");
            sServer = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "cloud", "cloud_server.py") + "\" --stop-with-stdin --seed \"" + seed + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            });
            string line = sServer.StandardOutput.ReadLine();
            Assert.True(line != null && line.StartsWith("PORT "), "the cloud stand-in did not start");
            sHost = "localhost:" + line.Substring(5);
        }

        /// <summary>A new client pointed at the stand-in, logged in as user when one is given.</summary>
        public void Connect(string user = null)
        {
            BelbedexHttpClient.RestartClient(new string[] { Host }, BelbedexHttpClient.BELBEDEX_CLOUD_REGION_EU, "");
            // A form shown earlier on this thread (by any test) leaves its synchronization context here, and the
            // client's awaits would wait for a message loop that does not run: the calls of this test go without it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            if (user != null)
                Assert.Equal(HttpStatusCode.OK, Tests.BrinoRex.MainWindowFixture.Pump(BelbedexCloudAuth.UserLogin(user, PASSWORD)));
        }
    }

    [CollectionDefinition("Cloud")]
    public class CloudCollection : ICollectionFixture<CloudStandIn>
    {
    }
}
