// Stand-in for QuestPDF (not served here): the element tree and a plain layout handed on to PDFsharp 6.
// Layout: elements top to bottom, rows and table rows as cells side by side; a page break comes between column
// items, table or grid rows and text lines; header and footer on every page; text wrapped at word boundaries.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing
{
    internal abstract class Element { }

    internal sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new();
    }

    // One decoration (padding, alignment, size, bottom border, text style) around one child.
    internal sealed class Box : Element, IContainer
    {
        public Element? Child;
        public float PaddingTop, PaddingBottom, PaddingLeft, BorderBottom;
        public float? Align, Width, Height;
        public string BorderColor = "#000000";
        public Func<TextStyle, TextStyle>? Style;
    }

    internal sealed class RowElement : Element
    {
        public readonly List<(float Size, bool Constant, Box Box)> Items = new();
    }

    internal sealed class ColumnElement : Element
    {
        public readonly List<Box> Items = new();
    }

    // A table, or a grid (equal columns with spacing): cells fill the rows left to right.
    internal sealed class TableElement : Element
    {
        public readonly List<float> Columns = new();
        public readonly List<Box> Header = new(), Cells = new();
        public float HorizontalSpacing, VerticalSpacing;
    }

    internal enum PageNumber { None, Current, Total }

    internal sealed class TextSpan
    {
        public string Text = "";
        public PageNumber Number;
        public Func<TextStyle, TextStyle> Style = s => s;
    }

    internal sealed class TextElement : Element
    {
        public readonly List<TextSpan> Spans = new();
    }

    internal sealed class ImageElement : Element
    {
        public readonly XImage Image;
        public bool FitArea;

        public ImageElement(byte[] data) => Image = XImage.FromStream(new MemoryStream(data));
    }

    internal readonly record struct Env(TextStyle Style, float Align, float? MaxHeight);

    internal sealed class Renderer
    {
        static readonly XGraphics measure;
        static readonly Regex words = new(@"\S+\s*|\s+");

        readonly PdfDocument document = new();
        readonly int totalPages;
        PageDescriptor page = null!;
        XGraphics? graphics;
        int pageNumber;
        float y, contentTop, contentBottom;

        static Renderer()
        {
            GlobalFontSettings.FontResolver ??= new FontResolver();
            measure = XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        Renderer(int totalPages) => this.totalPages = totalPages;

        // Laid out twice: the first pass counts the pages for TotalPages.
        public static void Generate(List<PageDescriptor> pages, Stream stream)
        {
            var count = new Renderer(0).Render(pages);
            var renderer = new Renderer(count);
            renderer.Render(pages);
            renderer.document.Save(stream, false);
        }

        int Render(List<PageDescriptor> pages)
        {
            foreach (var descriptor in pages)
            {
                page = descriptor;
                NewPage();
                Flow(page.ContentBox, page.MarginLeftPt, ContentWidth, new Env(page.Style, 0, null));
                FinishPage();
            }
            return pageNumber;
        }

        float ContentWidth => page.Width - page.MarginLeftPt - page.MarginRightPt;
        float PageHeight => Math.Min(page.Height, 14400);

        void NewPage()
        {
            if (graphics != null) FinishPage();
            var pdfPage = document.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.Width);
            pdfPage.Height = XUnit.FromPoint(PageHeight);
            graphics = XGraphics.FromPdfPage(pdfPage);
            graphics.DrawRectangle(new XSolidBrush(ToColor(page.Color)), 0, 0, page.Width, PageHeight);
            pageNumber++;
            var env = new Env(page.Style, 0, null);
            Draw(page.HeaderBox, page.MarginLeftPt, page.MarginTopPt, ContentWidth, env);
            contentTop = y = page.MarginTopPt + Measure(page.HeaderBox, ContentWidth, env);
            contentBottom = PageHeight - page.MarginBottomPt - Measure(page.FooterBox, ContentWidth, env);
        }

        void FinishPage()
        {
            Draw(page.FooterBox, page.MarginLeftPt, contentBottom, ContentWidth, new Env(page.Style, 0, null));
            graphics!.Dispose();
            graphics = null;
        }

        // Makes room for height, starting a new page when it does not fit (unless the page is still empty).
        void Room(float height)
        {
            // Content taller than a whole empty page is drawn anyway here and runs past the bottom
            // margin, whereas QuestPDF stops with a DocumentLayoutException for content that can
            // never fit.
            if (y + height > contentBottom && y > contentTop) NewPage();
        }

        static Env Inner(Box box, Env env) => env with
        {
            Style = box.Style?.Invoke(env.Style) ?? env.Style,
            Align = box.Align ?? env.Align,
            MaxHeight = box.Height ?? env.MaxHeight,
        };

        static float BoxWidth(Box box, float width) => Math.Min(box.Width ?? width, width);

        // Draws element at the cursor, breaking pages between its parts.
        void Flow(Element? element, float x, float width, Env env)
        {
            switch (element)
            {
                case Box { Height: null, Width: null } box:
                    y += box.PaddingTop;
                    Flow(box.Child, x + box.PaddingLeft, Math.Max(0, width - box.PaddingLeft), Inner(box, env));
                    y += box.PaddingBottom;
                    if (box.BorderBottom > 0) DrawBorder(box, x, y, width);
                    y += box.BorderBottom;
                    break;
                case ColumnElement column:
                    foreach (var item in column.Items) Flow(item, x, width, env);
                    break;
                case TableElement table:
                    var widths = ColumnWidths(table, width);
                    var header = table.Header.Count > 0 ? RowHeight(table.Header, widths, env) : 0;
                    var rows = Rows(table.Cells, table.Columns.Count).ToList();
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var height = RowHeight(rows[i], widths, env);
                        var first = i == 0 || y == contentTop;
                        Room((first ? header : 0) + height);
                        if (header > 0 && (first || y == contentTop)) y += DrawCells(table.Header, x, y, widths, table, env, header);
                        else if (i > 0) y += table.VerticalSpacing;
                        y += DrawCells(rows[i], x, y, widths, table, env, height);
                    }
                    if (rows.Count == 0 && header > 0)
                    {
                        Room(header);
                        y += DrawCells(table.Header, x, y, widths, table, env, header);
                    }
                    break;
                case TextElement text:
                    foreach (var line in Lines(text, width, env))
                    {
                        Room(line.Height);
                        DrawLine(line, x, y, width, env);
                        y += line.Height;
                    }
                    break;
                case null:
                    break;
                // A row, an image and any box with a set width or height take this branch, so each
                // is placed whole on one page; QuestPDF can carry the items of a row over a page
                // break.
                default:
                    var h = Measure(element, width, env);
                    Room(h);
                    Draw(element, x, y, width, env);
                    y += h;
                    break;
            }
        }

        float Measure(Element? element, float width, Env env)
        {
            switch (element)
            {
                case Box box:
                    // A fixed height is taken as it is even when the child is taller, so the child
                    // draws past the box; QuestPDF raises a layout error for content that does not
                    // fit a set height.
                    if (box.Height is { } fixedHeight) return fixedHeight;
                    var w = BoxWidth(box, width);
                    return box.PaddingTop + box.PaddingBottom + box.BorderBottom
                        + Measure(box.Child, Math.Max(0, w - box.PaddingLeft), Inner(box, env));
                case RowElement row:
                    var widths = RowWidths(row, width);
                    return row.Items.Select((item, i) => Measure(item.Box, widths[i], env)).DefaultIfEmpty(0).Max();
                case ColumnElement column:
                    return column.Items.Sum(item => Measure(item, width, env));
                case TableElement table:
                    var columns = ColumnWidths(table, width);
                    var rows = Rows(table.Cells, table.Columns.Count).Select(r => RowHeight(r, columns, env)).ToList();
                    return (table.Header.Count > 0 ? RowHeight(table.Header, columns, env) : 0)
                        + rows.Sum() + Math.Max(0, rows.Count - 1) * table.VerticalSpacing;
                case TextElement text:
                    return Lines(text, width, env).Sum(l => l.Height);
                case ImageElement image:
                    return (float)ImageSize(image, width, env).Height;
                default:
                    return 0;
            }
        }

        // Draws element whole at (x, top).
        void Draw(Element? element, float x, float top, float width, Env env)
        {
            switch (element)
            {
                case Box box:
                    var w = BoxWidth(box, width);
                    var inner = Inner(box, env);
                    x += (width - w) * env.Align;
                    Draw(box.Child, x + box.PaddingLeft, top + box.PaddingTop, Math.Max(0, w - box.PaddingLeft), inner);
                    if (box.BorderBottom > 0) DrawBorder(box, x, top + Measure(box, width, env) - box.BorderBottom, w);
                    break;
                case RowElement row:
                    var widths = RowWidths(row, width);
                    for (int i = 0; i < row.Items.Count; i++)
                    {
                        Draw(row.Items[i].Box, x, top, widths[i], env);
                        x += widths[i];
                    }
                    break;
                case ColumnElement column:
                    foreach (var item in column.Items)
                    {
                        Draw(item, x, top, width, env);
                        top += Measure(item, width, env);
                    }
                    break;
                case TableElement table:
                    var columns = ColumnWidths(table, width);
                    if (table.Header.Count > 0) top += DrawCells(table.Header, x, top, columns, table, env, RowHeight(table.Header, columns, env));
                    foreach (var cells in Rows(table.Cells, table.Columns.Count))
                        top += DrawCells(cells, x, top, columns, table, env, RowHeight(cells, columns, env)) + table.VerticalSpacing;
                    break;
                case TextElement text:
                    foreach (var line in Lines(text, width, env))
                    {
                        DrawLine(line, x, top, width, env);
                        top += line.Height;
                    }
                    break;
                case ImageElement image:
                    var size = ImageSize(image, width, env);
                    graphics!.DrawImage(image.Image, x + (width - size.Width) * env.Align, top, size.Width, size.Height);
                    break;
            }
        }

        void DrawBorder(Box box, float x, float top, float width)
            => graphics!.DrawLine(new XPen(ToColor(box.BorderColor), box.BorderBottom), x, top + box.BorderBottom / 2, x + width, top + box.BorderBottom / 2);

        float DrawCells(List<Box> cells, float x, float top, float[] widths, TableElement table, Env env, float height)
        {
            for (int i = 0; i < cells.Count && i < widths.Length; i++)
            {
                Draw(cells[i], x, top, widths[i], env);
                x += widths[i] + table.HorizontalSpacing;
            }
            return height;
        }

        float RowHeight(List<Box> cells, float[] widths, Env env)
            => cells.Select((cell, i) => Measure(cell, widths[Math.Min(i, widths.Length - 1)], env)).DefaultIfEmpty(0).Max();

        static IEnumerable<List<Box>> Rows(List<Box> cells, int columns)
            => cells.Chunk(Math.Max(1, columns)).Select(row => row.ToList());

        static float[] ColumnWidths(TableElement table, float width)
        {
            var free = width - table.HorizontalSpacing * Math.Max(0, table.Columns.Count - 1);
            var total = table.Columns.Sum();
            return table.Columns.Select(c => total > 0 ? free * c / total : 0).ToArray();
        }

        static float[] RowWidths(RowElement row, float width)
        {
            var free = Math.Max(0, width - row.Items.Where(i => i.Constant).Sum(i => i.Size));
            var relative = row.Items.Where(i => !i.Constant).Sum(i => i.Size);
            return row.Items.Select(i => i.Constant ? i.Size : relative > 0 ? free * i.Size / relative : 0).ToArray();
        }

        static XSize ImageSize(ImageElement image, float width, Env env)
        {
            double iw = Math.Max(1, image.Image.PointWidth), ih = Math.Max(1, image.Image.PointHeight);
            var scale = width / iw;
            // FitArea here only caps the height at a Height set on an enclosing box and otherwise
            // scales to the width alone; QuestPDF fits the image to both the width and the height
            // of the space it is given, including what is left on the page.
            if (image.FitArea && env.MaxHeight is { } maxHeight) scale = Math.Min(scale, maxHeight / ih);
            return new XSize(iw * scale, ih * scale);
        }

        sealed record Piece(string Text, XFont Font, XColor Color, double Width);

        sealed record TextLine(List<Piece> Pieces, float Height)
        {
            public double Width => Pieces.Sum(p => p.Width);
        }

        List<TextLine> Lines(TextElement text, float width, Env env)
        {
            var lines = new List<TextLine>();
            var current = new List<Piece>();
            double used = 0, height = 0;
            void Break()
            {
                if (current.Count > 0 && current[^1] is var last && last.Text.TrimEnd() is var trimmed && trimmed.Length < last.Text.Length)
                    current[^1] = last with { Text = trimmed, Width = measure.MeasureString(trimmed, last.Font).Width };
                lines.Add(new TextLine(current, (float)height));
                current = new List<Piece>();
                used = height = 0;
            }
            foreach (var span in text.Spans)
            {
                var style = span.Style(env.Style);
                var font = Font(style);
                var color = ToColor(style.Color);
                var content = span.Number switch
                {
                    PageNumber.Current => pageNumber.ToString(),
                    PageNumber.Total => Math.Max(totalPages, pageNumber).ToString(),
                    _ => span.Text,
                };
                var parts = content.Replace("\r\n", "\n").Split('\n');
                for (int p = 0; p < parts.Length; p++)
                {
                    if (p > 0)
                    {
                        height = Math.Max(height, font.GetHeight());
                        Break();
                    }
                    foreach (Match word in words.Matches(parts[p]))
                    {
                        var w = measure.MeasureString(word.Value, font).Width;
                        var trimmed = measure.MeasureString(word.Value.TrimEnd(), font).Width;
                        if (used > 0 && used + trimmed > width) Break();
                        current.Add(new Piece(word.Value, font, color, w));
                        used += w;
                        height = Math.Max(height, font.GetHeight());
                    }
                    if (parts[p].Length == 0) height = Math.Max(height, font.GetHeight());
                }
            }
            if (current.Count > 0 || height > 0) Break();
            return lines;
        }

        void DrawLine(TextLine line, float x, float top, float width, Env env)
        {
            double left = x + Math.Max(0, width - line.Width) * env.Align;
            foreach (var piece in line.Pieces)
            {
                graphics!.DrawString(piece.Text, piece.Font, new XSolidBrush(piece.Color), left, top, XStringFormats.TopLeft);
                left += piece.Width;
            }
        }

        static XFont Font(TextStyle style)
            => new(style.Family ?? FontResolver.Family, style.Size,
                (style.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (style.IsItalic ? XFontStyleEx.Italic : XFontStyleEx.Regular));

        // "#rrggbb" or "#aarrggbb".
        static XColor ToColor(string color)
        {
            var hex = color.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return hex.Length == 8
                ? XColor.FromArgb((int)(value >> 24), (int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255)
                : XColor.FromArgb(255, (int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255);
        }
    }

    // Every family is drawn with a sans-serif TrueType font found on the machine (DejaVu Sans from fonts-dejavu-core,
    // or Liberation Sans); a missing bold or italic face is simulated from the regular one.
    internal sealed class FontResolver : IFontResolver
    {
        public const string Family = "Sans";

        static readonly string[] folders = { "/usr/share/fonts", "/usr/local/share/fonts", AppContext.BaseDirectory };
        static readonly (string Face, string[] Files)[] faces =
        {
            ("Regular", new[] { "DejaVuSans.ttf", "LiberationSans-Regular.ttf" }),
            ("Bold", new[] { "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf" }),
            ("Italic", new[] { "DejaVuSans-Oblique.ttf", "LiberationSans-Italic.ttf" }),
            ("BoldItalic", new[] { "DejaVuSans-BoldOblique.ttf", "LiberationSans-BoldItalic.ttf" }),
        };

        readonly Dictionary<string, string> files = new();

        public FontResolver()
        {
            var found = folders.Where(Directory.Exists)
                .SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories))
                .ToList();
            foreach (var (face, names) in faces)
            {
                var file = names.Select(n => found.FirstOrDefault(f => Path.GetFileName(f) == n)).FirstOrDefault(f => f != null);
                if (file != null) files[face] = file;
            }
            if (!files.ContainsKey("Regular") && found.Count > 0) files["Regular"] = found[0];
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var face = (bold ? "Bold" : "") + (italic ? "Italic" : "");
            if (face.Length == 0) face = "Regular";
            if (files.ContainsKey(face)) return new FontResolverInfo(face);
            if (!files.ContainsKey("Regular"))
                throw new InvalidOperationException("No TrueType font found under /usr/share/fonts (install fonts-dejavu-core).");
            return new FontResolverInfo("Regular", bold, italic);
        }

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(files[faceName]);
    }
}
