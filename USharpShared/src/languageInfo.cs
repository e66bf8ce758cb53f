using System.Globalization;

namespace USharpShared
{
    /// <summary>
    /// A language the suite offers; DisplayName is what the language combo boxes show.
    /// </summary>
    public class languageInfo
    {
        public CultureInfo cultureInfo;

        public languageInfo(CultureInfo culture)
        {
            cultureInfo = culture;
        }

        public string DisplayName
        {
            get { return cultureInfo.NativeName; }
        }
    }

    /// <summary>
    /// A country, as returned by BrinoRex Global.getCurrentCountry.
    /// </summary>
    public class countryInfo
    {
        public RegionInfo regionInfo;

        public countryInfo(RegionInfo region)
        {
            regionInfo = region;
        }

        public string DisplayName
        {
            get { return regionInfo.DisplayName; }
        }
    }
}
