using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace SelreLin.MVVM;

/// <summary>
/// A menu entry built from a view model.
/// </summary>
public class MenuItemVm(string header, Action action)
{
    public string Header { get; } = header;

    public ICommand Command { get; } = new RelayCommand(action);
}

/// <summary>
/// A separator between menu entries.
/// </summary>
public class MenuSeparatorVm
{
}
