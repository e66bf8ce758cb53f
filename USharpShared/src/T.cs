using System;
using System.Collections.Generic;

namespace USharpShared
{
    /// <summary>
    /// Translation table filled by the ResourceStringLoader classes. A key added again overwrites
    /// the earlier text (several loaders share STR_OK, STR_CANCEL, STR_ERROR).
    /// getText looks up the application language by its full name (nl-BE), then by its two-letter
    /// language (nl), then English, and finally returns the key itself. %s1..%sN are replaced by
    /// the arguments, the highest index first so that %s1 does not eat the start of %s10.
    /// </summary>
    public class T
    {
        private static readonly Dictionary<string, Dictionary<string, string>> mTexts =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly object mLock = new object();

        public static void addTranslation(string language, string key, string text)
        {
            lock (mLock)
            {
                Dictionary<string, string> texts;
                if (!mTexts.TryGetValue(language, out texts))
                {
                    texts = new Dictionary<string, string>();
                    mTexts[language] = texts;
                }
                texts[key] = text;
            }
        }

        public static string getText(string key, params string[] args)
        {
            if (key == null)
                return key;

            System.Globalization.CultureInfo culture = SharedGlobal.getApplicationLanguage().cultureInfo;
            string text = find(culture.Name, key) ?? find(culture.TwoLetterISOLanguageName, key) ?? find("en", key) ?? key;

            if (args != null)
            {
                for (int i = args.Length; i >= 1; i--)
                    text = text.Replace("%s" + i, args[i - 1]);
            }
            return text;
        }

        private static string find(string language, string key)
        {
            lock (mLock)
            {
                Dictionary<string, string> texts;
                string text;
                if (mTexts.TryGetValue(language, out texts) && texts.TryGetValue(key, out text))
                    return text;
                return null;
            }
        }
    }
}
