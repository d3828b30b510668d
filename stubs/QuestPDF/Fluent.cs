// Stand-in for QuestPDF (not served here): the fluent API the app calls, building a tree of elements that
// QuestPDF.Drawing lays out and hands on to PDFsharp.
using QuestPDF.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class Document
    {
        readonly DocumentContainer container = new();

        Document() { }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document.container);
            return document;
        }

        public void GeneratePdf(string filePath)
        {
            using var stream = File.Create(filePath);
            Renderer.Generate(container.Pages, stream);
        }
    }

    public sealed class PageDescriptor
    {
        internal float Width = 595.28f, Height = 841.89f;
        internal float MarginLeftPt, MarginTopPt, MarginRightPt, MarginBottomPt;
        internal string Color = Helpers.Colors.White;
        internal TextStyle Style = TextStyle.Default;
        internal readonly Box HeaderBox = new(), ContentBox = new(), FooterBox = new();

        public void Size(PageSize size) => (Width, Height) = (size.Width, size.Height);
        public void Margin(float value, Unit unit = Unit.Point) => MarginLeftPt = MarginTopPt = MarginRightPt = MarginBottomPt = value.ToPoints(unit);
        public void PageColor(string color) => Color = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);
        public IContainer Header() => HeaderBox;
        public IContainer Content() => ContentBox;
        public IContainer Footer() => FooterBox;
    }

    public sealed class RowDescriptor
    {
        internal readonly RowElement Row = new();

        public IContainer RelativeItem(float size = 1) => Add(size, false);
        public IContainer ConstantItem(float size) => Add(size, true);

        IContainer Add(float size, bool constant)
        {
            var box = new Box();
            Row.Items.Add((size, constant, box));
            return box;
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly ColumnElement Column = new();

        public IContainer Item()
        {
            var box = new Box();
            Column.Items.Add(box);
            return box;
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Columns = new();

        public void RelativeColumn(float size = 1) => Columns.Add(size);
    }

    public sealed class TableCellDescriptor
    {
        internal readonly List<Box> Cells = new();

        public IContainer Cell()
        {
            var box = new Box();
            Cells.Add(box);
            return box;
        }
    }

    public sealed class TableDescriptor
    {
        internal readonly TableElement Table = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        {
            var columns = new TableColumnsDefinitionDescriptor();
            handler(columns);
            Table.Columns.AddRange(columns.Columns);
        }

        public void Header(Action<TableCellDescriptor> handler)
        {
            var header = new TableCellDescriptor();
            handler(header);
            Table.Header.AddRange(header.Cells);
        }

        public IContainer Cell()
        {
            var box = new Box();
            Table.Cells.Add(box);
            return box;
        }
    }

    public sealed class GridDescriptor
    {
        internal readonly TableElement Grid = new();
        int columns = 12;

        public void Columns(int value) => columns = value;
        public void HorizontalSpacing(float value) => Grid.HorizontalSpacing = value;
        public void VerticalSpacing(float value) => Grid.VerticalSpacing = value;

        public IContainer Item()
        {
            var box = new Box();
            Grid.Cells.Add(box);
            return box;
        }

        internal TableElement Build()
        {
            Grid.Columns.AddRange(Enumerable.Repeat(1f, columns));
            return Grid;
        }
    }

    public sealed class TextSpanDescriptor
    {
        internal readonly TextSpan Span;

        internal TextSpanDescriptor(TextSpan span) => Span = span;

        public TextSpanDescriptor FontSize(float value) => Style(s => s with { Size = value });
        /// <summary>
        /// SemiBold is the same as Bold here, because Renderer.Font picks only regular or bold;
        /// QuestPDF's SemiBold asks for the lighter weight 600.
        /// </summary>
        public TextSpanDescriptor SemiBold() => Style(s => s with { IsBold = true });
        public TextSpanDescriptor Bold() => Style(s => s with { IsBold = true });
        public TextSpanDescriptor Italic() => Style(s => s with { IsItalic = true });
        public TextSpanDescriptor FontColor(string color) => Style(s => s with { Color = color });

        TextSpanDescriptor Style(Func<TextStyle, TextStyle> change)
        {
            var previous = Span.Style;
            Span.Style = s => change(previous(s));
            return this;
        }
    }

    public sealed class TextDescriptor
    {
        internal readonly TextElement Text = new();

        public TextSpanDescriptor Span(string text) => Add(new TextSpan { Text = text });
        public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Number = PageNumber.Current });
        public TextSpanDescriptor TotalPages() => Add(new TextSpan { Number = PageNumber.Total });

        TextSpanDescriptor Add(TextSpan span)
        {
            Text.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }
    }

    public sealed class ImageDescriptor
    {
        internal readonly ImageElement Image;

        internal ImageDescriptor(ImageElement image) => Image = image;

        public ImageDescriptor FitArea()
        {
            Image.FitArea = true;
            return this;
        }
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };
        /// <summary>
        /// SemiBold sets bold here too, not the weight 600 that QuestPDF uses.
        /// </summary>
        public static TextStyle SemiBold(this TextStyle style) => style with { IsBold = true };
        public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
        public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
    }

    public static class DocumentContainerExtensions
    {
        public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            ((DocumentContainer)document).Pages.Add(page);
        }
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// The box's child is replaced without a check, so giving one container a second child
        /// silently drops the first; QuestPDF rejects that with a DocumentComposeException.
        /// </summary>
        static T Set<T>(IContainer container, T element) where T : Element
        {
            ((Box)container).Child = element;
            return element;
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var row = new RowDescriptor();
            handler(row);
            Set(container, row.Row);
        }

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var column = new ColumnDescriptor();
            handler(column);
            Set(container, column.Column);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            Set(container, table.Table);
        }

        public static void Grid(this IContainer container, Action<GridDescriptor> handler)
        {
            var grid = new GridDescriptor();
            handler(grid);
            Set(container, grid.Build());
        }

        public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point)
            => Set(container, new Box { PaddingTop = value.ToPoints(unit), PaddingBottom = value.ToPoints(unit) });
        public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point)
            => Set(container, new Box { PaddingTop = value.ToPoints(unit) });
        public static IContainer PaddingLeft(this IContainer container, float value, Unit unit = Unit.Point)
            => Set(container, new Box { PaddingLeft = value.ToPoints(unit) });

        public static IContainer AlignLeft(this IContainer container) => Set(container, new Box { Align = 0 });
        public static IContainer AlignCenter(this IContainer container) => Set(container, new Box { Align = 0.5f });
        public static IContainer AlignRight(this IContainer container) => Set(container, new Box { Align = 1 });
        // Vertical placement: the stand-in lays everything out from the top.
        public static IContainer AlignMiddle(this IContainer container) => Set(container, new Box());

        public static IContainer Width(this IContainer container, float value) => Set(container, new Box { Width = value });
        public static IContainer Height(this IContainer container, float value) => Set(container, new Box { Height = value });

        public static IContainer BorderBottom(this IContainer container, float value) => Set(container, new Box { BorderBottom = value });

        public static IContainer BorderColor(this IContainer container, string color)
        {
            ((Box)container).BorderColor = color;
            return container;
        }

        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler)
            => Set(container, new Box { Style = handler });

        public static TextSpanDescriptor Text(this IContainer container, string? text)
        {
            var descriptor = new TextDescriptor();
            Set(container, descriptor.Text);
            return descriptor.Span(text ?? "");
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            Set(container, descriptor.Text);
        }

        // The bytes are decoded here, so an image PDFsharp cannot read throws at this call.
        public static ImageDescriptor Image(this IContainer container, byte[] imageData)
            => new(Set(container, new ImageElement(imageData)));
    }
}
