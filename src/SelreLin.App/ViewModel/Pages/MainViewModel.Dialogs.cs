using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Dialogs.Settings;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ViewModel.Pages;

// the main window's menu entries for the dialogs nothing else opens: compact seconds, the tournament report and About
public partial class MainViewModel
{
    [RelayCommand]
    private void EditCompactSeconds()
    {
        var compactSeconds = new CompactSeconds();
        // The dialog edits a fresh CompactSeconds filled from the saved setting. TryLoad's result
        // is not checked, so the dialog opens whatever TryLoad left in it.
        compactSeconds.TryLoad(Properties.Settings.Default.CompactSeconds);
        new CompactSecondsDialogService().ShowDialog(R.EditCompactStartIntervals.Get(), new CompactSecondsDialogVm(compactSeconds));
    }

    [RelayCommand]
    private void CreateTournamentReport() => ReportManager.CreateTournamentReport();

    [RelayCommand]
    private void About() => new AboutDialogService().ShowDialog(R.AboutSelreLin.Get(), new AboutDialogVm());
}

// the report menu of the open competition, made by ReportManager
public partial class CompetitionViewModel
{
    /// <summary>
    /// Each read builds a new ReportManager and list, so the menu follows the competition's current
    /// teams, type and laps settings.
    /// </summary>
    public IEnumerable<object> ReportItems => new ReportManager(_state).GenerateItems().ToList();
}
