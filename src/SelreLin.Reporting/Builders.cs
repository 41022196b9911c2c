/*
 * Supplies the pieces a table is assembled from: wrappers that turn a container callback or a
 * table callback into an IBuildable, a builder that records a table entry's cells with their
 * spans, and a per-cell builder that stores size, border, padding, alignment, background and text
 * style. Callers fill a TableEntryBuilder inside a callback, and each Cell call appends a
 * CellDefinition whose CellBuilder the caller keeps tuning fluently. Nothing is drawn while
 * configuring: TableBuilder later walks the recorded definitions and calls Build, and only then
 * are the stored settings applied and the content callbacks run.
 */
using System;
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Reporting;

/// <summary>
/// Adapts a free-form container callback; Build ignores the table builder and hands the container
/// straight to the callback.
/// </summary>
internal class ContainerBuildable : IBuildable
{
    private readonly Action<IContainer> _handler;

    public ContainerBuildable(Action<IContainer> handler)
    {
        _handler = handler;
    }

    public void Build(TableBuilder tableBuilder, IContainer container)
    {
        container.Element(_handler);
    }
}

/// <summary>
/// Defers to TableBuilder.ComposeTable, so the callback runs only at build time, against a new
/// TableEntryBuilder on every build.
/// </summary>
internal class TableBuildable : IBuildable
{
    private readonly Action<TableEntryBuilder> _handler;

    public TableBuildable(Action<TableEntryBuilder> handler)
    {
        _handler = handler;
    }

    public void Build(TableBuilder tableBuilder, IContainer container)
    {
        tableBuilder.ComposeTable(container, _handler);
    }
}

public class TableEntryBuilder
{
    /// <summary>
    /// Applies to the next Cell or Skip only and is reset to 1 afterwards, so Span(3) then
    /// Cell("a") then Cell("b") records spans 3 and 1.
    /// </summary>
    private int _currentSpan = 1;
    internal List<CellDefinition> Cells { get; } = new();
    internal bool EnableBorders { get; private set; } = true;
    private TextStyle _defaultTextStyle;
    
    public TableEntryBuilder Span(int span)
    {
        _currentSpan = span;
        return this;
    }

    public TableEntryBuilder DisableBorders()
    {
        EnableBorders = false;
        return this;
    }

    /// <summary>
    /// Only affects cells created after this call, because each Cell captures the current value
    /// when it is created.
    /// </summary>
    public void DefaultTextStyle(TextStyle textStyle)
    {
        _defaultTextStyle = textStyle;
    }
    
    /// <summary>
    /// Records an empty slot that still occupies its span; the table fills it with an empty text
    /// element.
    /// </summary>
    public void Skip()
    {
        Cells.Add(
            new CellDefinition(_currentSpan, null));
        _currentSpan = 1;
    }

    /// <summary>
    /// Converts the value with ToString, so null passes null text, and applies the cell's
    /// configured TextStyle to the resulting text.
    /// </summary>
    public CellBuilder Cell(object text = null)
    {
        return Cell(
            (container, style) => container.Text(text?.ToString()).Style(style));
    }

    /// <summary>
    /// The handler and component overloads ignore the cell's TextStyle; only the entry-wide default
    /// text style reaches their content.
    /// </summary>
    public CellBuilder Cell(Action<IContainer> handler)
    {
        return Cell((container, _) => handler(container));
    }

    public CellBuilder Cell(IComponent component)
    {
        return Cell((container, _) => container.Component(component));
    }

    private CellBuilder Cell(Action<IContainer, TextStyle> handler)
    {
        // Copied into a local so that later DefaultTextStyle calls leave cells already created
        // unchanged.
        var defaultTextStyle = _defaultTextStyle;
        var cell = new CellBuilder((container, style) =>
        {
            if (defaultTextStyle != null)
            {
                container = container.DefaultTextStyle(defaultTextStyle);    
            }
            
            handler(container, style);
        });
        
        Cells.Add(
            new CellDefinition(_currentSpan, cell));
        
        _currentSpan = 1;
        return cell;
    }
}

/// <summary>
/// Each setter overwrites the previous value and returns this; nothing touches a container until
/// Build.
/// </summary>
public class CellBuilder : IBuildable
{
    private readonly Action<IContainer, TextStyle> _handler;
    private float? _height;
    private float? _minHeight;
    /// <summary>
    /// Defaults give 2 points of padding left and right, none on top and 1 point at the bottom, all
    /// taken from TableBuilder's constants.
    /// </summary>
    private float _paddingLeft = TableBuilder.PaddingHorizontal;
    private float _paddingRight = TableBuilder.PaddingHorizontal;
    private float _paddingTop;
    private float _paddingBottom = TableBuilder.PaddingVertical;
    private float? _borderLeft;
    private float? _borderRight;
    private float? _borderTop;
    private float? _borderBottom;
    private TextStyle _style = TextStyle.Default;
    private HorizontalAlignment _horizontalAlignment;
    private string _background;

    public CellBuilder(Action<IContainer, TextStyle> handler)
    {
        _handler = handler;
    }

    public CellBuilder Height(float height)
    {
        _height = height;
        return this;
    }
    
    public CellBuilder MinHeight(float minHeight)
    {
        _minHeight = minHeight;
        return this;
    }
    
    public CellBuilder BorderLeft(float value = TableBuilder.BorderSize)
    {
        _borderLeft = value;
        return this;
    }
    
    public CellBuilder BorderRight(float value = TableBuilder.BorderSize)
    {
        _borderRight = value;
        return this;
    }
    
    public CellBuilder BorderTop(float value = TableBuilder.BorderSize)
    {
        _borderTop = value;
        return this;
    }
    
    public CellBuilder BorderBottom(float value = TableBuilder.BorderSize)
    {
        _borderBottom = value;
        return this;
    }
    
    public CellBuilder BorderVertical(float value = TableBuilder.BorderSize)
    {
        BorderLeft(value);
        BorderRight(value);
        return this;
    }
    
    public CellBuilder BorderHorizontal(float value = TableBuilder.BorderSize)
    {
        BorderTop(value);
        BorderBottom(value);
        return this;
    }
    
    public CellBuilder Border(float value = TableBuilder.BorderSize)
    {
        BorderVertical(value);
        BorderHorizontal(value);
        return this;
    }
    
    public CellBuilder PaddingLeft(float value)
    {
        _paddingLeft = value;
        return this;
    }
    
    public CellBuilder PaddingRight(float value)
    {
        _paddingRight = value;
        return this;
    }

    public CellBuilder PaddingTop(float value)
    {
        _paddingTop = value;
        return this;
    }
    
    public CellBuilder PaddingBottom(float value)
    {
        _paddingBottom = value;
        return this;
    }
    
    public CellBuilder PaddingHorizontal(float value)
    {
        PaddingLeft(value);
        PaddingRight(value);
        return this;
    }
    
    public CellBuilder PaddingVertical(float value)
    {
        PaddingTop(value);
        PaddingBottom(value);
        return this;
    }
    
    public CellBuilder Padding(float value)
    {
        PaddingHorizontal(value);
        PaddingVertical(value);
        return this;
    }

    /// <summary>
    /// Besides setting the alignment, optionally replaces the left padding; AlignRight does the
    /// same for the right side.
    /// </summary>
    public CellBuilder AlignLeft(float? padding = null)
    {
        _horizontalAlignment = HorizontalAlignment.Left;
        if (padding != null)
        {
            _paddingLeft = padding.Value;
        }
        return this;
    }
    
    public CellBuilder AlignCenter()
    {
        _horizontalAlignment = HorizontalAlignment.Center;
        return this;
    }
    
    public CellBuilder AlignRight(float? padding = null)
    {
        _horizontalAlignment = HorizontalAlignment.Right;
        if (padding != null)
        {
            _paddingRight = padding.Value;
        }
        
        return this;
    }

    /// <summary>
    /// Replaces the whole style, discarding earlier FontSize, Bold or Italic calls; those modifiers
    /// derive a new style from the current one, so call order matters.
    /// </summary>
    public CellBuilder Style(TextStyle style)
    {
        _style = style;
        return this;
    }
    
    public CellBuilder FontSize(float value)
    {
        _style = _style.FontSize(value);
        return this;
    }

    public CellBuilder NormalWeight()
    {
        _style = _style.NormalWeight();
        return this;
    }

    public CellBuilder Bold()
    {
        _style = _style.Bold();
        return this;
    }
    
    public CellBuilder SemiBold()
    {
        _style = _style.SemiBold();
        return this;
    }
    
    public CellBuilder Italic()
    {
        _style = _style.Italic();
        return this;
    }
    
    public CellBuilder Background(string background)
    {
        _background = background;
        return this;
    }

    /// <summary>
    /// Settings are applied outermost first: height limits, background, borders, then vertical
    /// centring and horizontal stretching, the horizontal alignment and finally padding, so padding
    /// lies inside the borders and the alignment.
    /// </summary>
    public void Build(TableBuilder tableBuilder, IContainer container)
    {
        // container configuration
        if (_height != null)
        {
            container = container.Height(_height.Value);
        }
        
        if (_minHeight != null)
        {
            container = container.MinHeight(_minHeight.Value);
        }

        if (_background != null)
        {
            container = container.Background(_background);
        }
        
        if (_borderLeft != null)
        {
            container = container.BorderLeft(_borderLeft.Value);
        }
        
        if (_borderRight != null)
        {
            container = container.BorderRight(_borderRight.Value);
        }
        
        if (_borderTop != null)
        {
            container = container.BorderTop(_borderTop.Value);
        }
        
        if (_borderBottom != null)
        {
            container = container.BorderBottom(_borderBottom.Value);
        }

        container = container.AlignMiddle().ExtendHorizontal();
        
        // Any value other than Left, Center or Right throws InvalidOperationException at build
        // time.
        container = _horizontalAlignment switch
        {
            HorizontalAlignment.Left => container.AlignLeft(),
            HorizontalAlignment.Center => container.AlignCenter(),
            HorizontalAlignment.Right => container.AlignRight(),
            _ => throw new InvalidOperationException("Unknown alignment")
        };

        // Centred cells get no left or right padding, so PaddingLeft, PaddingRight and the padding
        // arguments of AlignLeft and AlignRight have no effect on them.
        if (_horizontalAlignment != HorizontalAlignment.Center)
        {
            container = container.PaddingLeft(_paddingLeft).PaddingRight(_paddingRight);
        }

        container = container.PaddingTop(_paddingTop).PaddingBottom(_paddingBottom);

        // call the configured element handler
        _handler(container, _style);
    }
}

/// <summary>
/// A null Builder marks a slot recorded by Skip; Span counts the table columns covered, disabled
/// ones included.
/// </summary>
public class CellDefinition
{
    internal CellDefinition(int span, IBuildable builder)
    {
        Span = span;
        Builder = builder;
    }

    internal int Span { get; }
    internal IBuildable Builder { get; }
}
