// Stands in for the QuestPDF library (not served here): the public types K-Jump's report code names.
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>Most pages one document may have before layout gives up.</summary>
        public static int DocumentLayoutExceptionThreshold { get; set; } = 250;
        public static bool EnableCaching { get; set; } = true;
        public static bool CheckIfAllTextGlyphsAreAvailable { get; set; }
    }
}

namespace QuestPDF.Drawing
{
    public class DocumentMetadata
    {
        /// <summary>
        /// Has no fields in this stub, unlike QuestPDF, whose DocumentMetadata carries title,
        /// author and similar properties.
        /// </summary>
        public static DocumentMetadata Default => new();
    }
}

namespace QuestPDF.Elements
{
    public interface ILine { }
}

namespace QuestPDF.Elements.Table
{
    public interface ITableCellContainer : IContainer { }
}

namespace QuestPDF.Infrastructure
{
    public interface IContainer { }

    public interface IComponent
    {
        void Compose(IContainer container);
    }

    public interface IDocumentContainer { }

    public interface IDocument
    {
        DocumentMetadata GetMetadata();
        void Compose(IDocumentContainer container);
    }

    /// <summary>
    /// Only Point here; QuestPDF's Unit also has inches, centimetres, millimetres and more.
    /// </summary>
    public enum Unit { Point }

    /// <summary>
    /// Only FitArea here; QuestPDF also has FitWidth, FitHeight and Resize.
    /// </summary>
    public enum ImageScaling { FitArea }

    /// <summary>Text style; unset values come from the surrounding default style.</summary>
    public sealed record TextStyle
    {
        public static TextStyle Default { get; } = new();
        internal float? Size { get; init; }
        internal bool? Bold { get; init; }
        internal bool? Italic { get; init; }
        internal string? Color { get; init; }
        internal string? Family { get; init; }
        internal float? LineHeight { get; init; }

        internal TextStyle Merge(TextStyle o) => new()
        {
            Size = o.Size ?? Size, Bold = o.Bold ?? Bold, Italic = o.Italic ?? Italic,
            Color = o.Color ?? Color, Family = o.Family ?? Family, LineHeight = o.LineHeight ?? LineHeight
        };
    }
}

namespace QuestPDF.Helpers
{
    public static class Colors
    {
        public const string Transparent = "#00000000";
    }

    public class PageSize(float width, float height)
    {
        public readonly float Width = width;
        public readonly float Height = height;
    }

    public static class PageSizes
    {
        public static PageSize A4 => new(595.28f, 841.89f);

        public static PageSize Landscape(this PageSize size) => new(size.Height, size.Width);
    }
}
