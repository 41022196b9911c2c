/*
 * Shows LiveFisConfigDialogView using the inherited DialogService behavior unchanged.
 */
using SelreLin.App.View.Dialogs;
using SelreLin.MVVM.Services;

namespace SelreLin.App.Services
{
    public class LiveFisConfigDialogService : DialogService<LiveFisConfigDialogView>
    {
    }
}
