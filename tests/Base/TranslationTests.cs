using System.Globalization;
using USharpShared;
using Xunit;

namespace Tests.Base
{
    [Collection("Language")]
    public class TranslationTests
    {
        [Fact]
        public void LookupGoesCultureThenLanguageThenEnglishThenKey()
        {
            T.addTranslation("en", "TST_GREETING", "Hello");
            T.addTranslation("nl", "TST_GREETING", "Hallo");
            T.addTranslation("nl-BE", "TST_GREETING", "Dag");

            SharedGlobal.setLanguage(new CultureInfo("nl-BE"));
            Assert.Equal("Dag", T.getText("TST_GREETING"));
            SharedGlobal.setLanguage(new CultureInfo("nl-NL"));
            Assert.Equal("Hallo", T.getText("TST_GREETING"));
            SharedGlobal.setLanguage(new CultureInfo("fr-FR"));
            Assert.Equal("Hello", T.getText("TST_GREETING"));
            Assert.Equal("TST_NOT_TRANSLATED", T.getText("TST_NOT_TRANSLATED"));
            Assert.Null(T.getText(null));
            SharedGlobal.setLanguage(new CultureInfo("en-US"));
        }

        [Fact]
        public void PlaceholdersAreReplacedFromTheHighestIndexAndReAddOverwrites()
        {
            SharedGlobal.setLanguage(new CultureInfo("en-US"));
            T.addTranslation("en", "TST_COUNT", "old");
            T.addTranslation("en", "TST_COUNT", "%s10 of %s1");

            string[] args = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" };
            Assert.Equal("j of a", T.getText("TST_COUNT", args));
        }
    }
}
