// Stand-in for I2 Localization, which no registry serves: the game's current language code.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguageCode { get; set; } = "en";
    }
}
