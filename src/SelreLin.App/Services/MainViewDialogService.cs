/*
 * Opens MainView as the application's new main window rather than as a dialog. The previous main
 * window is hidden, not closed, and the title argument goes unused.
 */
using SelreLin.App.View.Pages;
using SelreLin.MVVM.Services;
using System.Windows;

namespace SelreLin.App.Services
{
    public class MainViewDialogService : DialogService<MainView>
    {
        public override void Show(string title, object dataContext)
        {
            var dlg = new MainView { DataContext = dataContext };
            var parent = Application.Current.MainWindow;
            Application.Current.MainWindow = dlg;
            parent?.Hide();
            dlg.Show();
        }
    }
}
