/*
 * Shows a view model with a title, either modally or modelessly.
 */
namespace SelreLin.MVVM.Services
{
    public interface IDialogService
    {
        bool? ShowDialog(string title, object dataContext);
        void Show(string title, object dataContext);
    }
}
