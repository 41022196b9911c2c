/*
 * Dialog service whose dialogs are shown in an InputDialogView.
 */
using SelreLin.Core.View.Dialogs;
using SelreLin.MVVM.Services;

namespace SelreLin.Core.Services;

public class InputDialogService : DialogService<InputDialogView>
{
    public InputDialogService()
    {
    }
}
