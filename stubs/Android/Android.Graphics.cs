// Stand-in for Android's Android.Graphics (with .Drawables), Android.Util and Android.Net namespaces: only the members the app calls.
using System.Globalization;

namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly uint argb;

        public Color(int argb) => this.argb = (uint)argb;

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Transparent => new Color(0);
        public static Color DarkBlue => new Color(unchecked((int)0xFF00008B));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms are read here. Android's ParseColor also takes color names such
            // as "red" or "gray", which this stub rejects with the same exception.
            if (colorString.Length is not (7 or 9) || colorString[0] != '#')
                throw new ArgumentException("Unknown color", nameof(colorString));
            uint value = uint.Parse(colorString[1..], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
        }

        public static implicit operator int(Color color) => unchecked((int)color.argb);

        public override string ToString() => $"#{argb:X8}";
    }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(bool bold) => Bold = bold;

        public bool Bold { get; }

        public static Typeface Default { get; } = new Typeface(false);
        public static Typeface DefaultBold { get; } = new Typeface(true);
    }

    /// <summary>An image in memory, ARGB pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] pixels;

        internal Bitmap(int width, int height, int[] pixels) { Width = width; Height = height; this.pixels = pixels; }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// There is no bounds check here, though Android throws for a point outside the bitmap; an
        /// x past the width reads the next row, so (Width, 0) gives pixel (0, 1).
        /// </summary>
        public int GetPixel(int x, int y) => pixels[y * Width + x];
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes an image file; null when the file is no image it can read.</summary>
        public static Bitmap? DecodeFile(string? pathName) =>
            pathName != null && File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length) : null;

        /// <summary>Decodes PNG data (the format the app's images are kept in here); null for anything else.</summary>
        public static Bitmap? DecodeByteArray(byte[] data, int offset, int length) =>
            PngDecoder.Decode(data.AsSpan(offset, length));
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable(Color color) : Drawable
    {
        public Color Color { get; } = color;
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }

        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The host's screen: a medium-density (160 dpi) display.</summary>
        public float Density { get; set; } = 1f;
        public float ScaledDensity { get; set; } = 1f;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics? metrics) => unit switch
        {
            ComplexUnitType.Dip => value * (metrics?.Density ?? 1f),
            ComplexUnitType.Sp => value * (metrics?.ScaledDensity ?? 1f),
            _ => value
        };
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        Uri(string text)
        {
            int colon = text.IndexOf(':');
            bool hasScheme = colon > 0 && text[..colon].All(c => char.IsAsciiLetterOrDigit(c) || c is '+' or '-' or '.');
            Scheme = hasScheme ? text[..colon] : null;
            string rest = hasScheme ? text[(colon + 1)..] : text;
            if (rest.StartsWith("//")) { int slash = rest.IndexOf('/', 2); rest = slash < 0 ? "" : rest[slash..]; }
            // Android's Path decodes percent-escapes and is null for an opaque URI such as
            // "mailto:a@b", while this stub keeps escapes and returns "a@b".
            Path = rest.Split('?', '#')[0];
            this.text = text;
        }

        readonly string text;

        public string? Scheme { get; }

        public string? Path { get; }

        public static Uri? Parse(string? uriString) => uriString == null ? null : new Uri(uriString);

        public override string ToString() => text;
    }
}
