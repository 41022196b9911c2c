using SelreLin.App.View.Dialogs;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Services.Interfaces;

namespace SelreLin.App.Services
{
    public class HillGatesDialogService : DialogService<HillGatesDialogView>
    {
    }
}
