/*
 * Dialog service whose dialogs are shown in a LicenseDialogView.
 */
using SelreLin.Core.View.Dialogs;
using SelreLin.MVVM.Services;

namespace SelreLin.Core.Services;

public class LicenseDialogService : DialogService<LicenseDialogView>
{
    public LicenseDialogService()
    {
    }
}
