using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs.Settings;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ViewModel.Pages;

// the main window's menu entries for the dialogs nothing else opens: compact seconds and the tournament report
public partial class MainViewModel
{
    [RelayCommand]
    private void EditCompactSeconds()
    {
        var compactSeconds = new CompactSeconds();
        compactSeconds.TryLoad(Properties.Settings.Default.CompactSeconds);
        new CompactSecondsDialogService().ShowDialog(R.EditCompactStartIntervals.Get(), new CompactSecondsDialogVm(compactSeconds));
    }

    [RelayCommand]
    private void CreateTournamentReport() => ReportManager.CreateTournamentReport();
}

// the report menu of the open competition, made by the first commit's ReportManager
public partial class CompetitionViewModel
{
    public IEnumerable<object> ReportItems => new ReportManager(_state).GenerateItems().ToList();
}
