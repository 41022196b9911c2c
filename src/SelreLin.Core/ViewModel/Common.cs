/*
 * Static user-interface helpers for view models. The error box and the conflicts dialog go through
 * Dispatcher.Invoke, so background threads can call them and wait until they close. A further
 * helper opens a competitor page.
 */
using System.Windows;
using SelreLin.Core.Data;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.ViewModel.Dialogs;
using SelreLin.Lib;
using Serilog;

namespace SelreLin.Core.ViewModel;

public static class Common
{
    public static void ShowErrorDialog(Exception exception, string? message = null)
    {
        // The caller's message comes first, then a blank line, then the exception text.
        ShowErrorDialog(message == null ? exception.Message : message + Environment.NewLine + Environment.NewLine + exception.Message);
    }

    public static void ShowErrorDialog(string message)
    {
        Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, R.Error.Get(), MessageBoxButton.OK, MessageBoxImage.Error));
    }

    /// <summary>Shows the conflicts of an import; the user picks per value. False when cancelled.</summary>
    public static bool ResolveConflicts(IReadOnlyList<ConflictsResolver.Conflict> conflicts)
    {
        // ShowDialog returns bool?, and only true counts as accepted, so null and false both mean
        // cancelled.
        return Application.Current.Dispatcher.Invoke(() =>
            new ConflictsDialogService().ShowDialog(R.Import.Get(), new ConflictsDialogVm(conflicts)) == true);
    }

    public static void ShowFisCompetitor(int? fisCode)
    {
        // Without a FIS code nothing is opened.
        if (fisCode == null) return;
        try
        {
            // Errors from formatting or opening are logged, not shown.
            ProcessUtil.Open(string.Format(Settings.Default.FisCompetitorUrl, fisCode));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Show FIS competitor");
        }
    }
}
