// Stand-in for I2.Loc (I2 Localization). The game's language asset is missing, so no term has a
// translation and a lookup gives the term back; the current language is held.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } = "English";
        public static string CurrentLanguageCode { get; set; } = "en";
    }

    public static class ScriptLocalization
    {
        /// <summary>No translations are loaded: the term itself.</summary>
        public static string Get(string Term) { return Term; }
    }
}
