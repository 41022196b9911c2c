/*
 * Composes a fixed-width table as a QuestPDF component: an optional title and header on top, a
 * list of content entries, and an optional footer attached to the last entry. Columns must be
 * called first, since it resolves concrete widths from the constructor width and every table-style
 * entry lays its cells out against that list. Title, Header and Footer setters replace earlier
 * values, while each Content call appends. Each content entry becomes its own unsplittable column
 * item, and table entries are built through ComposeTable with a new TableEntryBuilder each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Reporting;

public class TableBuilder : IComponent
{
    private readonly float _width;
    private static readonly TextStyle DefaultStyle = TextStyle.Default.FontSize(9);
    private static readonly TextStyle DefaultTitleStyle = TextStyle.Default.FontSize(13).SemiBold();
    internal const float BorderSize = 0.5f;
    internal const float PaddingHorizontal = 2;
    internal const float PaddingVertical = 1;

    /// <summary>
    /// Includes disabled columns, so cell spans count them while only enabled ones become table
    /// columns.
    /// </summary>
    private List<SimpleColumnDefinition> _columnDefinitions;
    private IBuildable _title;
    private IBuildable _header;
    private IBuildable _footer;
    private readonly List<IBuildable> _content;
    

    public TableBuilder(float width)
    {
        this._width = width;
        _columnDefinitions = new List<SimpleColumnDefinition>();
        _content = new List<IBuildable>();
        MaxShowEntireContentCount = 12;
        HeaderBackground = Colors.Transparent;
    }

    public bool ShowEntireContent { get; set; }
    public int MaxShowEntireContentCount { get; set; }
    public string HeaderBackground { get; set; }
    public string RowEvenColor { get; set; }
    public bool DrawRows { get; set; } = true;

    public void Columns(Action<ColumnsBuilder> handler)
    {
        var builder = new ColumnsBuilder();
        handler(builder);
        _columnDefinitions = builder.ComputeColumns(_width);
    }

    public void Title(Action<IContainer> handler)
    {
        _title = new ContainerBuildable(handler);
    }

    public void Header(Action<IContainer> handler)
    {
        _header = new ContainerBuildable(handler);
    }

    public void HeaderTable(Action<TableEntryBuilder> handler)
    {
        _header = new TableBuildable(handler);
    }

    public void Footer(IComponent component)
    {
        _footer = new ContainerBuildable(c => c.Component(component));
    }
    
    public void Footer(Action<IContainer> handler)
    {
        _footer = new ContainerBuildable(handler);
    }

    public void FooterTable(Action<TableEntryBuilder> handler)
    {
        _footer = new TableBuildable(handler);
    }
    
    public void Content(IComponent component)
    {
        _content.Add(new ContainerBuildable(c => c.Component(component)));
    }
    
    public void Content(Action<IContainer> handler)
    {
        _content.Add(new ContainerBuildable(handler));
    }

    public void ContentTable(Action<TableEntryBuilder> handler)
    {
        _content.Add(new TableBuildable(handler));
    }


    public void Compose(IContainer container)
    {
        // With no content entries nothing is drawn, not even the title or header.
        if (_content.Count == 0)
        {
            return;
        }
        
        container.Width(_width).Decoration(decoration =>
        {
            decoration.Before(before =>
            {
                // Title and header share one unsplittable column so they stay together; the return
                // keeps them from being drawn a second time below.
                if (_title != null && _header != null)
                {
                    before.ShowEntire().Column(column =>
                    {
                        _title.Build(this, column.Item().DefaultTextStyle(DefaultTitleStyle).PaddingHorizontal(PaddingHorizontal).PaddingBottom(PaddingVertical));
                        _header.Build(this, column.Item().Background(HeaderBackground));
                    });
                    return;
                }
                
                if (_title != null)
                {
                    _title.Build(this, before.ShowEntire()
                        .DefaultTextStyle(DefaultTitleStyle)
                        .PaddingHorizontal(PaddingHorizontal)
                        .PaddingBottom(PaddingVertical));
                }

                if (_header != null)
                {
                    _header.Build(this, before.ShowEntire().Background(HeaderBackground));
                }
            });

            decoration.Content(content =>
            {
                // Keeping the whole content together is attempted only up to
                // MaxShowEntireContentCount entries, 12 by default; longer lists may split between
                // entries, each entry still kept whole.
                if (ShowEntireContent && _content.Count <= MaxShowEntireContentCount)
                {
                    content = content.ShowEntire();
                }
                
                content.Column(ComposeContent);
            });
        });
    }

    private void ComposeContent(ColumnDescriptor column)
    {
        for (var i = 0; i < _content.Count; i++)
        {
            var entry = _content[i];
            var element = column.Item().ShowEntire();
            // Zero-based odd indices, that is the second, fourth and later even-numbered entries,
            // get RowEvenColor.
            if (RowEvenColor != null && i % 2 == 1) element = element.Background(RowEvenColor);
            // The footer is built inside the last entry's item, so it shares that entry's
            // ShowEntire and background and stays on the same page as it.
            if (i == _content.Count - 1 && _footer != null)
            {
                element.Column(lastColumn =>
                {
                    entry.Build(this, lastColumn.Item());
                    _footer.Build(this, lastColumn.Item().PaddingTop(PaddingHorizontal));
                });
            }
            else
            {
                entry.Build(this, element);
            }
        }
    }

    internal void ComposeTable(IContainer container, Action<TableEntryBuilder> handler)
    {
        // invoke configuration function
        var entryBuilder = new TableEntryBuilder();
        handler(entryBuilder);

        // compose table
        if (entryBuilder.EnableBorders)
        {
            // With DrawRows the whole table is boxed; without it only side borders are drawn and
            // the per-cell top and bottom borders below are skipped.
            container = DrawRows ? container.Border(BorderSize) : container.BorderLeft(BorderSize).BorderRight(BorderSize);
        }
        
        container.DefaultTextStyle(DefaultStyle).Table(table =>
        {
            table.ColumnsDefinition(ComposeColumns);

            // compose cells
            var currentColumnIndex = 0;
            var currentRowIndex = 0;
            // Spans, including those over disabled columns, must add up to whole rows: 4 columns
            // and spans 1, 2, 1, 4 give 8, that is 2 rows, while a total of 7 throws. With an
            // empty column list the integer division throws DivideByZeroException.
            var fullSpan = entryBuilder.Cells.Sum(x => x.Span);
            var rows = fullSpan / _columnDefinitions.Count;

            if (fullSpan % _columnDefinitions.Count != 0)
            {
                throw new InvalidOperationException("Invalid columns");
            }

            foreach (var cell in entryBuilder.Cells)
            {
                // Subtracts the disabled columns the cell covers, counting from the cell's
                // starting column, so each cell is expected to end within its row.
                var reducedSpen = cell.Span;
                for (var s = currentColumnIndex; s < currentColumnIndex + cell.Span; s++)
                {
                    if (!_columnDefinitions[s].Enabled)
                    {
                        reducedSpen--;
                    }
                }
                
                var isFirstRow = currentRowIndex / _columnDefinitions.Count == 0; 
                // currentRowIndex is a running span position, and dividing by the column count
                // gives the row: with 4 columns and spans 1, 2, 1, 4 the cells start at 0, 1, 3
                // and 4, so the first three are on row 0 and the last is on row 1, the last row.
                var isLastRow = currentRowIndex / _columnDefinitions.Count == rows - 1;
                currentRowIndex += cell.Span;
                currentColumnIndex = currentRowIndex % _columnDefinitions.Count;

                // A cell lying wholly in disabled columns is not emitted, which keeps the
                // remaining cells aligned with the enabled columns.
                if (reducedSpen != 0)
                {
                    var cellContainer = table.Cell().ColumnSpan((uint) reducedSpen);
                    if (entryBuilder.EnableBorders && DrawRows)
                    {
                        if (isFirstRow)
                        {
                            cellContainer = cellContainer.BorderTop(BorderSize);
                        }

                        if (isLastRow)
                        {
                            cellContainer = cellContainer.BorderBottom(BorderSize);
                        }
                    }

                    if (cell.Builder != null)
                    {
                        cell.Builder.Build(this, cellContainer);
                    }
                    else
                    {
                        cellContainer.Text((string)null);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Disabled columns get no table column; each width is already a fixed value resolved by
    /// ColumnsBuilder.
    /// </summary>
    private void ComposeColumns(TableColumnsDefinitionDescriptor columns)
    {
        foreach (var colDef in _columnDefinitions.Where(x => x.Enabled))
        {
            columns.ConstantColumn(colDef.Width);
        }
    }
}
