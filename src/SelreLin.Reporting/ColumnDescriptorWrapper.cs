/*
 * Wraps a QuestPDF column so a spacer item of the configured height in points goes between
 * consecutive items, and a page break is added only if items were added since the last break,
 * which also drops the spacer before the next item.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.Reporting;

public class ColumnDescriptorWrapper
{
    private readonly ColumnDescriptor _column;
    private float _spacing;
    private bool _hasItems;

    public ColumnDescriptorWrapper(ColumnDescriptor column) =>
        _column = column;

    public void Spacing(float spacing) =>
        _spacing = spacing;

    public IContainer Item()
    {
        if (this._hasItems)
        {
            _column.Item()
                .Height(_spacing, Unit.Point);

            return _column.Item();
        }
        _hasItems = true;
        return _column.Item();
    }

    public void PageBreak()
    {
        if (!_hasItems)
            return;
        _hasItems = false;
        _column.Item().PageBreak();
    }
}
