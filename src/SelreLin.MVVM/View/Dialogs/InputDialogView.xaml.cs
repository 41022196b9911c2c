/*
 * Fills the inputs panel with one element per input of the InputDialogVm set as DataContext. It
 * rebuilds the panel when the data context changes or when the view model reports a new Inputs
 * value.
 */
using SelreLin.Localization.Properties;
using System.ComponentModel;
using System.Windows;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.MVVM.View.Dialogs;

/// <summary>
/// Shows the inputs of an <see cref="InputDialogVm"/> one below the other.
/// </summary>
public partial class InputDialogView
{
    public InputDialogView()
    {
        InitializeComponent();
        OkButton.Content = R.OK.Get();
        CancelButton.Content = R.Cancel.Get();
        // Moves the change subscription from the old view model to the new one, so a replaced view
        // model no longer triggers rebuilds here.
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is InputDialogVm old)
                old.PropertyChanged -= Vm_PropertyChanged;
            if (e.NewValue is InputDialogVm vm)
                vm.PropertyChanged += Vm_PropertyChanged;
            BuildInputs();
        };
    }

    private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(InputDialogVm.Inputs))
            BuildInputs();
    }

    private void BuildInputs()
    {
        // Clearing comes first, so a context that is not an InputDialogVm leaves the panel empty.
        InputsPanel.Children.Clear();
        if (DataContext is not InputDialogVm vm)
            return;

        foreach (var input in vm.Inputs)
        {
            // Each input builds its own control, given the view model.
            var element = input.CreateElement(vm);
            element.Margin = new Thickness(0, 0, 0, 8);
            InputsPanel.Children.Add(element);
        }
    }
}
