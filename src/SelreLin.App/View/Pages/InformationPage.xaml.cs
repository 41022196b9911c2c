/*
 * Moves the classes block within the page grid according to the chosen competition type. Combined
 * and Team put it on row 2 spanning the width; other types return it to row 0 in its original
 * column.
 */
using SelreLin.Core.Data;
using System.Windows;
using System.Windows.Controls;

namespace SelreLin.App.View.Pages;

/// <summary>
/// Interaction logic for InformationPage.xaml
/// </summary>
public partial class InformationPage : UserControl
{
    private readonly int _classesColumn;

    public InformationPage()
    {
        InitializeComponent();

        // The column set in the markup is stored once so it can be restored after Combined or Team
        // moved the block to column 0.
        _classesColumn = (int)tblClasses.GetValue(Grid.ColumnProperty);
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (((ComboBox)sender).SelectedItem is CompetitionType type)
        {
            if (type == CompetitionType.Combined || type == CompetitionType.Team)
            {
                tblClasses.SetValue(Grid.RowProperty, 2);
                tblClasses.SetValue(Grid.ColumnProperty, 0);
                // 100 exceeds the column count, and Grid limits the span to the columns it has.
                tblClasses.SetValue(Grid.ColumnSpanProperty, 100);
            }
            else
            {
                tblClasses.SetValue(Grid.RowProperty, 0);
                tblClasses.SetValue(Grid.ColumnProperty, _classesColumn);
                // Setting UnsetValue clears the local span instead of fixing a number.
                tblClasses.SetValue(Grid.ColumnSpanProperty, DependencyProperty.UnsetValue);
            }
        }
    }
}
