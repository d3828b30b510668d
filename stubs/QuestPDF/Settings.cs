// Stand-in for QuestPDF (not served here): the drawing is handed on to a served PDF library.
namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }
}

namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }

        // The stand-in draws every glyph the font has and never checks; the app always turns the check off.
        public static bool CheckIfAllTextGlyphsAreAvailable { get; set; } = true;
    }
}
