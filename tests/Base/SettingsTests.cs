using System;
using System.IO;
using USharpShared;
using USharpShared.SettingsManager;
using Xunit;

namespace Tests.Base
{
    public class SettingsTests
    {
        private static string NewStore()
        {
            return Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"), "settings.xml");
        }

        [Fact]
        public void ValuesWrittenByOneProgramAreReadByAnother()
        {
            string store = NewStore();
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9);
            new AppSettingsManager(store).SetAppSetting("cloudRegion", 1);
            new AppSettingsManager(store).SetAppSetting("lastCheckForUpdates", when);

            AppSettingsManager other = new AppSettingsManager(store);
            Assert.Equal(1, other.GetAppSetting("cloudRegion", 0));
            Assert.Equal(when, other.GetAppSetting<DateTime>("lastCheckForUpdates"));
        }

        [Fact]
        public void EncryptedSettingsAreStoredCipheredAndReadBack()
        {
            AppSettingsManager settings = new AppSettingsManager(NewStore());
            settings.SetEncryptedAppSetting("password", "secret");

            Assert.NotEqual("secret", settings.GetAppSetting<string>("password"));
            Assert.Equal("secret", settings.GetEncryptedAppSetting("password"));
        }
    }
}
