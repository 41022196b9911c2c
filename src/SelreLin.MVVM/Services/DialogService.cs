/*
 * Creates a window of the given type for a view model and shows it either modally or modelessly.
 * When the view model can ask to close, the window answers that request and drops its subscription
 * once it has closed, so the view model does not keep a reference to the window.
 */
using System.Windows;

namespace SelreLin.MVVM.Services;

/// <summary>
/// Shows a <typeparamref name="TView"/> window with the view model as its DataContext; a view model that
/// implements <see cref="IDialogResultVmHelper"/> closes it by raising RequestCloseDialog.
/// </summary>
public class DialogService<TView> : IDialogService where TView : Window, new()
{
    public bool? ShowDialog(string title, object dataContext)
    {
        var view = Create(title, dataContext, true);
        // The owner is the active window other than the new one, or none when no window is active.
        view.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive && x != view);
        return view.ShowDialog();
    }

    public bool? ShowDialog(Enum title, object dataContext) => ShowDialog(SelreLin.Localization.CustomResourceManager.Get(title), dataContext);

    public virtual void Show(string title, object dataContext)
    {
        Create(title, dataContext, false).Show();
    }

    private static TView Create(string title, object dataContext, bool modal)
    {
        var view = new TView { DataContext = dataContext };
        if (!string.IsNullOrEmpty(title))
            view.Title = title;

        if (dataContext is IDialogResultVmHelper helper)
        {
            void Close(object? sender, RequestCloseDialogEventArgs e)
            {
                // Setting DialogResult closes a modal window and becomes the return value of
                // ShowDialog; a modeless window is closed directly.
                if (modal)
                    view.DialogResult = e.DialogResult;
                else
                    view.Close();
            }

            helper.RequestCloseDialog += Close;
            view.Closed += (_, _) => helper.RequestCloseDialog -= Close;
        }
        return view;
    }
}
