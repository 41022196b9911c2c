/*
 * One lap in a dialog list. OrderIndex is zero-based, and the display number is one higher.
 */
using SelreLin.Localization.Properties;

namespace SelreLin.App.ViewModel.Dialogs;

public class DialogLapVm(int orderIndex)
{
    public int OrderIndex { get; } = orderIndex;
    public int OrderNumber => OrderIndex + 1;
    public string DisplayName { get; set; } = $"{R.Lap.Get()} {orderIndex + 1}";
}
