/*
 * Turns declared column widths into concrete widths for a given table width. Fixed columns take
 * their width first, in declaration order; relative columns then share what is left by weight,
 * within their minimum and maximum widths. When the widths cannot fit, the enabled column with the
 * lowest priority value is disabled and the computation is retried until it fits or no prioritised
 * column remains. The result keeps one entry per declared column, disabled ones with width 0 and
 * Enabled false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.Reporting;

public class ColumnsBuilder
{
    private readonly List<ColumnDefinition> _columns = new List<ColumnDefinition>();
    
    public ColumnDefinition Const(float width)
    {
        var column = new ColumnDefinition(width, false);
        _columns.Add(column);
        return column;
    }

    public ColumnDefinition Relative(float width = 1)
    {
        var column = new ColumnDefinition(width, true);
        _columns.Add(column);
        return column;
    }
    
    internal List<SimpleColumnDefinition> ComputeColumns(float tableWidth)
    {
        // copy definition
        var output = _columns.ToDictionary(x => x, x => new SimpleColumnDefinition
        {
            Enabled = x.Enabled,
            Width = 0
        });
        // Columns switched off through EnableIf are left out before any width is computed.
        var columns = _columns.Where(x => output[x].Enabled).ToList();

        // Caps retries; after 999 failed passes the method throws instead of looping.
        for (var i = 0; i < 1_000; i++)
        {
            if (i == 999)
            {
                throw new InvalidOperationException("Column attempts");
            }

            if (TryComputeColumns(columns, tableWidth, output))
            {
                break;
            }

            // Only columns with a priority can be dropped, lowest value first; a column without
            // one is never removed, so when no prioritised column is left the layout throws.
            var removedColumn = columns.Where(x => x.PriorityValue != null).MinBy(x => x.PriorityValue);
            if (removedColumn == null)
            {
                throw new InvalidOperationException("Remove column");
            }

            output[removedColumn!].Enabled = false;
            output[removedColumn!].Width = 0;
            columns.Remove(removedColumn!);
        }

        return output.Values.ToList();
    }
    
    private bool TryComputeColumns(
        List<ColumnDefinition> columns, 
        float availableWidth, 
        Dictionary<ColumnDefinition, SimpleColumnDefinition> output)
    {
        // The out argument overwrites availableWidth with what remains after the fixed columns,
        // and that remainder is what the relative pass divides.
        if (!ComputeConstColumns(columns, availableWidth, output, out availableWidth))
        {
            return false;
        }

        if (!ComputeRelativeColumns(columns, availableWidth, output))
        {
            return false;
        }

        return true;
    }

    private static bool ComputeConstColumns(List<ColumnDefinition> columns, float availableWidth, Dictionary<ColumnDefinition, SimpleColumnDefinition> output, out float nextAvailableWidth)
    {
        var constColumns = columns.Where(x => x.Relative == false);

        nextAvailableWidth = availableWidth;
        foreach (var column in constColumns)
        {
            // A fixed column is never shrunk to fit; one wider than the remaining width fails the
            // pass.
            if (column.Width > nextAvailableWidth)
            {
                return false;
            }

            output[column].Width = column.Width;
            nextAvailableWidth -= column.Width;
        }

        return true;
    }
    
    private static bool ComputeRelativeColumns(List<ColumnDefinition> columns, float availableWidth, Dictionary<ColumnDefinition, SimpleColumnDefinition> output)
    {
        var relativeColumns = new List<ColumnDefinition>();
        var postAvailableWidth = availableWidth;
        var relativeColumnsDefinitions = columns.Where(x => x.Relative).ToList();
        var relativeSum = relativeColumnsDefinitions.Sum(x => x.Width);
        // Example: 200 points with weights 1 and 9 and the default minimum of 20 give a unit of 20
        // and shares 20 and 180; with 100 points the first share is 10, below 20, so it is pinned
        // to 20 and only the second column joins the final split.
        var relativeUnit = availableWidth / relativeSum;
        foreach (var column in relativeColumnsDefinitions)
        {
            if (column.Width * relativeUnit < column.MinWidthValue)
            {
                output[column].Width = column.MinWidthValue;
                postAvailableWidth = postAvailableWidth - column.MinWidthValue;
                
                if (postAvailableWidth < 0)
                {
                    return false;
                }
            }
            else
            {
                relativeColumns.Add(column);
            }
        }
        
        var finalRelativeSum = relativeColumns.Sum(x => x.Width);
        // Unpinned columns share what is left by weight; in the 100-point example the unit is
        // 80/9, so the weight-9 column gets 80. A share that now falls below its minimum fails the
        // pass instead of being pinned.
        var finalRelativeUnit = postAvailableWidth / finalRelativeSum;
        foreach (var column in relativeColumns)
        {
            var possible = column.Width * finalRelativeUnit; 
            if (possible < column.MinWidthValue)
            {
                return false;
            }
            
            // A share above the maximum is cut to it; the cut amount is not handed to other
            // columns.
            if (possible > column.MaxWidthValue)
            {
                possible = column.MaxWidthValue;
            }
            
            output[column].Width = possible;
        }

        return true;
    }
}

public class ColumnDefinition
{
    internal bool Enabled { get; set; } = true;
    internal float MinWidthValue { get; private set; } = 20;
    internal float MaxWidthValue { get; private set; } = float.MaxValue;
    internal ColumnDefinition(float width, bool relative)
    {
        Width = width;
        Relative = relative;
    }

    internal float Width { get; }
    internal bool Relative { get; }
    internal int? PriorityValue { get; private set; }

    public ColumnDefinition MinWidth(float minWidth)
    {
        MinWidthValue = minWidth;
        return this;
    }
    
    public ColumnDefinition MaxWidth(float maxWidth)
    {
        MaxWidthValue = maxWidth;
        return this;
    }
    
    public ColumnDefinition Priority(int priority)
    {
        PriorityValue = priority;
        return this;
    }
    
    public ColumnDefinition EnableIf(bool enabled)
    {
        Enabled = enabled;
        return this;
    }
}

internal class SimpleColumnDefinition
{
    public float Width { get; set; }
    public bool Enabled { get; set; }
}
