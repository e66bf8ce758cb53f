namespace USharpShared
{
    /// <summary>
    /// USharpShared's own texts. This commit holds none of them: every key it would add falls
    /// back to the key itself through T.getText.
    /// </summary>
    public class ResourceStringLoader
    {
        public static void LoadTranslations()
        {
        }
    }
}
