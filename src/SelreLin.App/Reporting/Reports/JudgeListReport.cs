/*
 * Lays out a blank judges' marking sheet as a PDF. The header is a boxed component with "Date" and
 * "Checked by" lines over the last round and competition name, and the page has no footer. The
 * body has one table per class of qualified jumping competitors, each row holding a bib, an
 * optional name and five empty mark boxes. Competitors are sorted by SelectedOrder before
 * grouping, so that order carries into every table.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class JudgeListReport : CompetitionReportBase
{
    public JudgeListReport(CompetitionReportContext context)
        : base(context)
    {
        HasFooter = false;
        // If there is no last round, the null name concatenates as empty and the title starts with
        // " - ".
        CustomHeader = new Header(Context.Args.LastRound?.Name + " - " + Args.Competition.Name);
    }

    public override void Compose(IContainer container)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // Sorting comes before grouping because LINQ GroupBy keeps the source order inside
            // each group and emits groups in order of first appearance. Each table therefore lists
            // starters in SelectedOrder, and classes follow their earliest starter.
            foreach (IGrouping<Class, CompetitorComputed> item in from x in Context.GetQualifiedCompetitorsJumping()
                                                                  orderby x.SelectedOrder
                                                                  group x by x.Model.Class)
            {
                // Competitors whose Model.Class is null get no table at all.
                if (item.Key != null)
                {
                    column.Item().Component(CreateTable(item.Key, item.ToList()));
                }
            }
        });
    }

    private TableBuilder CreateTable(Class cls, List<CompetitorComputed> competitors)
    {
        // An unset option counts as off.
        bool showNames = Context.Args.GetOption(ReportOption.ShowNames) ?? false;
        TableBuilder tableBuilder = TableHelpers.CreateTableBuilder(Colors.Transparent, drawRows: false);
        tableBuilder.Title(c => c.Text(DataHelpers.ConvertToTitle(cls)));
        // Seven columns: bib, a name column taking the remaining width, then five fixed 55pt boxes
        // for flight, landing, outrun, total and style.
        tableBuilder.Columns(columns =>
       {
           columns.Const(TableHelpers.BibWidth);
           columns.Relative(1f);
           columns.Const(55f);
           columns.Const(55f);
           columns.Const(55f);
           columns.Const(55f);
           columns.Const(55f);
       });
        tableBuilder.HeaderTable(delegate (TableEntryBuilder header)
        {
            header.DefaultTextStyle(TextStyle.Default.FontSize(10f).SemiBold());
            // The first header row must fill all seven columns: 2 skipped, 4 under "Marks" and 1
            // skipped. "Marks" thus spans flight through total, and style stays outside the
            // bracket.
            header.Span(2).Skip();
            header.Span(4).Cell(R.Marks.Get()).BorderVertical(0.5f)
                .AlignCenter();
            header.Skip();
            // The second header row gives one label per column, in the same order as the boxes
            // below.
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.Flight.Get()).AlignCenter()
                .BorderLeft(0.5f);
            header.Cell(R.Landing.Get()).AlignCenter();
            header.Cell(R.Outrun.Get()).AlignCenter();
            header.Cell(R.Total.Get()).AlignCenter()
                .BorderRight(0.5f);
            header.Cell(R.Style.Get()).AlignCenter();
        });
        foreach (CompetitorComputed competitor in competitors)
        {
            // With ShowNames off the cell is blank for judges to write in. With it on, a
            // competitor without DataCompetitor yields null.
            string name = (showNames ? competitor.Model.DataCompetitor?.Fullname : "");
            tableBuilder.ContentTable(delegate (TableEntryBuilder content)
            {
                content.DefaultTextStyle(TextStyle.Default.FontSize(10f));
                content.Bib(competitor.Model);
                // MinHeight leaves room for handwriting, because the remaining cells have no
                // content to size the row.
                content.Cell(name).MinHeight(18f).PaddingLeft(4f)
                    .BorderVertical(0.5f);
                // These five empty cells line up with the five mark columns. The table is built
                // with drawRows false, so only their vertical borders separate the boxes.
                content.Cell().BorderVertical(0.5f);
                content.Cell().BorderVertical(0.5f);
                content.Cell().BorderVertical(0.5f);
                content.Cell().BorderVertical(0.5f);
                content.Cell().BorderVertical(0.5f);
            });
        }
        return tableBuilder;
    }

    /// <summary>
    /// Page header component: a bordered box with the date and checked-by labels, each followed by
    /// a 60pt rule to write on, and the title text below them.
    /// </summary>
    private class Header : IComponent
    {
        private string title;

        public Header(string title)
        {
            this.title = title;
        }

        public void Compose(IContainer container)
        {
            ColumnExtensions.Column(container.PaddingBottom(8f).Border(0.5f).PaddingHorizontal(4f), delegate (ColumnDescriptor nested)
            {
                nested.Item().DefaultTextStyle(TextStyle.Default.FontSize(10f).SemiBold()).Row(delegate (RowDescriptor row)
                {
                    row.AutoItem().Text(R.Date.Get() + ":");
                    row.AutoItem().AlignBottom().Width(60f)
                        .LineHorizontal(0.5f);
                    row.AutoItem().PaddingLeft(20f).Text(R.CheckedBy.Get() + ":");
                    row.AutoItem().AlignBottom().Width(60f)
                        .LineHorizontal(0.5f);
                });
                nested.Item().DefaultTextStyle(TextStyle.Default.FontSize(10f)).Text(title);
            });
        }
    }
}
