/*
 * Keeps the competitors and equipment grids at matching vertical positions when the view switches
 * between them. Each grid's scroll handler records its latest vertical offset. When the equipment
 * grid's visibility changes, the grid being shown is scrolled to the offset last recorded for the
 * other grid.
 */
using System.Windows.Controls;
using System.Windows;
using Serilog;
using System;

namespace SelreLin.App.View.Pages;

public partial class DataCompetitorsPage : UserControl
{
    double _scrollCompetitors;
    double _scrollEquipment;

    public DataCompetitorsPage()
    {
        InitializeComponent();

        dgEquipment.IsVisibleChanged += DgEquipment_IsVisibleChanged;
    }

    private void DgEquipment_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            Scroll(dgEquipment, _scrollCompetitors);
        }
        else
        {
            Scroll(dgCompetitors, _scrollEquipment);
        }
    }

    private void DgCompetitors_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Only scrolls with a vertical change update the stored offset, so horizontal scrolls
        // leave it unchanged.
        if (e.VerticalChange != 0)
        {
            _scrollCompetitors = e.VerticalOffset;
        }
    }

    private void DgEquipment_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (e.VerticalChange != 0)
        {
            _scrollEquipment = e.VerticalOffset;
        }
    }

    private void Scroll(DataGrid dataGrid, double offset)
    {
        try
        {
            // The scroll viewer is read from a non-public DataGrid property by reflection; any
            // failure is logged and the grid keeps its position.
            if (typeof(DataGrid).InvokeMember("InternalScrollHost",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.GetProperty,
                binder: null, target: dataGrid, args: null) is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset(offset);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Scroll datagrid");
        }
    }
}
