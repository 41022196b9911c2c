/*
 * Shared layout values and helpers for QuestPDF reports: usable page widths from A4 with a 1 cm
 * margin, text styles, colors and fixed column widths, plus factories for tables, spaced columns
 * and stacked cells. Widths scaled from PageMargin are cast to int, which drops the fraction.
 * CreateTableBuilder gives TableBuilder the width that matches the orientation, while
 * StandardColumn and VerticalList wrap QuestPDF column layouts around caller callbacks.
 */
using System;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Reporting
{
    public static class TableHelpers
    {
        // Constants for document size and padding
        public static readonly float PageContentWidth = PageSizes.A4.Width - (2 * PageMargin);
        /// <summary>
        /// Landscape swaps the A4 sides, so its usable width is the page height minus both margins.
        /// </summary>
        public static readonly float PageLandscapeContentWidth = PageSizes.A4.Height - (2 * PageMargin);

        // Centralized style definitions
        public static readonly TextStyle TopHeaderStyle = TextStyle.Default.FontSize(9).SemiBold();

        public static readonly TextStyle BottomHeaderStyle = TextStyle.Default.FontSize(8);

        // 28.346457
        public const float PageMargin = 28.346457f; // 1 cm

        public const float BorderSize = 0.5f;

        // 70.86614
        public const float LogoSize = 2.5f * PageMargin; // 2.5 cm

        public const float SmallLogoSize = 1.875f * PageMargin; // 1.875 cm

        public const string AccentColor = "#4169aa";
        public const string HeaderColor = "#d8e7ee";
        public const string DetailsBackgroundColor = "#f0f0f0";
        public const string DetailsHeaderColor = "#696969";

        public const int RankWidth = 25;
        /// <summary>
        /// Margin-based widths truncate when cast: 1.06 × 28.346457 ≈ 30.05 gives 30 points.
        /// </summary>
        public const int BibWidth = (int)(1.06f * PageMargin);
        public const int PointsWidth = (int)(1.24f * PageMargin);
        public const int SeedWidth = 23;
        public const int FisWidth = 35;
        public const int CcMarkWidth = 10;
        public const int QualifiedMarkWidth = 10;
        public const int LicenseWidth = 85;
        public const int CcBibWidth = 23;
        public const int CcTeamBibWidth = (int)(1.06f * PageMargin);
        public const int CcTagWidth = (int)(1.13f * PageMargin);
        public const int CcTimeWidth = (int)(1.42f * PageMargin);
        public const int CcStartTimeWidth = (int)(1.7f * PageMargin);
        public const int LaneWidth = (int)(1.24f * PageMargin);
        public const int MeasurementWidth = (int)(1.24f * PageMargin);
        public const int DistrictBirthdateRightWidth = (int)(1.77f * PageMargin);
        public const int ClassNameWidth = (int)(2.5f * PageMargin);
        public const int TeamRowHeight = 18;

        public static TableBuilder CreateTableBuilder(string headerBackground = HeaderColor, bool landscape = false, string rowEvenColor = null, bool drawRows = true)
        {
            // The width is chosen by orientation, and rowEvenColor is passed on unchanged, null by
            // default.
            return new TableBuilder(landscape ? PageLandscapeContentWidth : PageContentWidth)
            {
                HeaderBackground = headerBackground,
                RowEvenColor = rowEvenColor,
                DrawRows = drawRows
            };
        }

        public static void StandardColumn(IContainer container, Action<ColumnDescriptorWrapper> handler)
        {
            container.Column(column =>
            {
                var c = new ColumnDescriptorWrapper(column);
                // Spacing is set before the handler runs, so every item it adds is 5 points apart.
                c.Spacing(5);
                handler(c);
            });
        }

        public static string Truncate(string text, int length)
        {
            // Null text is returned as null instead of failing on Length.
            if (text == null)
            {
                return null;
            }

            // Clamping to the text length lets short strings pass whole: ("Hello", 3) gives "Hel",
            // and ("Hello", 10) gives "Hello".
            var chars = Math.Min(length, text.Length);
            return text[..chars];
        }

        public static CellBuilder VerticalList(TableEntryBuilder entryBuilder, params Action<IContainer>[] handlers)
            => entryBuilder.Cell(c =>
                c.ExtendHorizontal()
                    .Column(column =>
                    {
                        // Each handler draws into its own column item, stacked top to bottom in
                        // argument order, and ExtendHorizontal makes the stack fill the cell
                        // width.
                        foreach (var handler in handlers)
                        {
                            handler(column.Item());
                        }
                    }));
    }
}
