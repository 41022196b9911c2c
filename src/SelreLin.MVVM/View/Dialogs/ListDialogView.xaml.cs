/*
 * Sets up the list from the view model in DataContext by looking up SelectionMode and
 * SubmitCommand by name through reflection, so any ListDialogVm<T> works whatever its T.
 */
using SelreLin.Localization.Properties;
using System.Windows.Controls;
using System.Windows.Input;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.MVVM.View.Dialogs;

/// <summary>
/// Shows the items of a <see cref="ListDialogVm{T}"/>; a double click picks the item.
/// </summary>
public partial class ListDialogView
{
    public ListDialogView()
    {
        InitializeComponent();
        OkButton.Content = R.OK.Get();
        CancelButton.Content = R.Cancel.Get();
        DataContextChanged += (_, _) =>
        {
            // A context without a SelectionMode property of type ListSelectionMode leaves the
            // list's current mode as it is; values other than Multiple and Extended map to Single.
            if (DataContext?.GetType().GetProperty(nameof(ListDialogVm<object>.SelectionMode))?.GetValue(DataContext) is ListSelectionMode mode)
                List.SelectionMode = mode switch
                {
                    ListSelectionMode.Multiple => SelectionMode.Multiple,
                    ListSelectionMode.Extended => SelectionMode.Extended,
                    _ => SelectionMode.Single
                };
        };
        // The command is run with a null parameter and only when the context has such a property.
        List.MouseDoubleClick += (_, _) => (DataContext?.GetType().GetProperty(nameof(ListDialogVm<object>.SubmitCommand))?.GetValue(DataContext) as ICommand)?.Execute(null);
    }
}
