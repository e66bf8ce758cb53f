using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using FendaTia.BelbedexHttp;
using Xunit;

namespace Tests.FendaTia
{
    /// <summary>
    /// Starts the cloud stand-in (stubs/cloud/cloud_server.py) once for the "Cloud" collection, with the
    /// users of the seed below, and stops it at the end. The client is static, so every test that talks
    /// to the cloud belongs to this collection and starts with Connect (a fresh client, logged out).
    /// </summary>
    public class CloudStandIn : IDisposable
    {
        public const string PASSWORD = "secret-1";
        private const string SEED = @"{""users"": [
  {""email"": ""installer@localhost"", ""password"": ""secret-1"", ""prof_category"": ""installer"", ""name"": ""Ina"", ""surname"": ""Staller"", ""language"": ""en""},
  {""email"": ""fresh@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""gdpr@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""profile@localhost"", ""password"": ""secret-1"", ""language"": ""en"", ""city"": ""Torino""},
  {""email"": ""eula@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""blob@localhost"", ""password"": ""secret-1"", ""language"": ""en""},
  {""email"": ""inactive@localhost"", ""password"": ""secret-1"", ""active"": false},
  {""email"": ""complete@test.localhost"", ""password"": ""secret-1"", ""prof_category"": ""installer"", ""language"": ""en"", ""name"": ""Co"", ""surname"": ""Mplete"",
   ""business_name"": ""Installations"", ""fiscalCode"": ""X1"", ""cellphone"": ""1"", ""phoneNumber"": ""2"", ""address"": ""Via 1"", ""city"": ""Torino"",
   ""province"": ""TO"", ""zip_code"": ""10100"", ""auth_email"": ""1"", ""stm_list"": [{""STM_ID"": ""1"", ""is_applyed"": ""1""}, {""STM_ID"": ""2"", ""is_applyed"": ""-1""}]},
  {""email"": ""history@localhost"", ""password"": ""secret-1"", ""prof_category"": ""installer"", ""language"": ""en""},
  {""email"": ""verified@localhost"", ""password"": ""secret-1"", ""prof_category"": ""installer"", ""prof_category_validated"": ""1"", ""language"": ""en""}],
 ""preactivation_history"": {""history@localhost"": [
  {""SKU_SERIAL_NUMBER"": ""AAAA-0001"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-01 10:00:00""},
  {""SKU_SERIAL_NUMBER"": ""AAAA-0002"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-02 10:00:00""},
  {""SKU_SERIAL_NUMBER"": ""AAAA-0003"", ""STATUS"": ""PREACTIVATED"", ""PREACTIVATION_TS"": ""2024-03-03 10:00:00""}]}}";

        private readonly Process mServer;

        public string Host { get; private set; }

        public CloudStandIn()
        {
            string dir = Path.GetDirectoryName(typeof(CloudStandIn).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "cloud", "cloud_server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));

            string seed = Path.Combine(Path.GetTempPath(), "cloud-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(seed, SEED);
            mServer = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "cloud", "cloud_server.py") + "\" --stop-with-stdin --seed \"" + seed + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            });
            string line = mServer.StandardOutput.ReadLine();
            Assert.True(line != null && line.StartsWith("PORT "), "the cloud stand-in did not start");
            Host = "localhost:" + line.Substring(5);
        }

        /// <summary>A new client pointed at the stand-in, logged in as user when one is given.</summary>
        public void Connect(string user = null)
        {
            BelbedexHttpClient.RestartClient(new string[] { Host }, BelbedexHttpClient.BELBEDEX_CLOUD_REGION_EU, "");
            // A form shown earlier on this thread (by any test) leaves its synchronization context here, and the
            // client's awaits would wait for a message loop that does not run: the calls of this test go without it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            if (user != null)
                Assert.Equal(HttpStatusCode.OK, System.Threading.Tasks.Task.Run(() => BelbedexCloudAuth.UserLogin(user, PASSWORD)).GetAwaiter().GetResult());
        }

        public void Dispose()
        {
            if (!mServer.HasExited)
                mServer.Kill();
            mServer.Dispose();
        }
    }

    [CollectionDefinition("Cloud")]
    public class CloudCollection : ICollectionFixture<CloudStandIn>
    {
    }
}
