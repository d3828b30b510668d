// Stand-in for QuestPDF (not served here): the infrastructure types the app names.
namespace QuestPDF.Infrastructure
{
    public enum Unit { Point, Centimetre }

    // A place in the document that takes one element (text, image, row, column, table, grid or a decoration).
    public interface IContainer { }

    public interface IDocumentContainer { }

    // The text look; changed through the TextStyle extensions in QuestPDF.Fluent.
    public sealed record TextStyle
    {
        internal static TextStyle Default { get; } = new();

        internal float Size { get; init; } = 12;
        internal bool IsBold { get; init; }
        internal bool IsItalic { get; init; }
        internal string Color { get; init; } = "#000000";
        internal string? Family { get; init; }
    }

    internal static class Units
    {
        public static float ToPoints(this float value, Unit unit) => unit == Unit.Centimetre ? value * 72f / 2.54f : value;
    }
}

namespace QuestPDF.Helpers
{
    public sealed class PageSize(float width, float height)
    {
        public float Width { get; } = width;
        public float Height { get; } = height;
    }

    public static class PageSizes
    {
        public static PageSize Letter => new(8.5f * 72, 11f * 72);
    }

    // Colours as "#rrggbb" strings (the Material palette's shades).
    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Medium = "#9E9E9E";
            public const string Lighten2 = "#E0E0E0";
            public const string Darken1 = "#757575";
        }
    }
}
