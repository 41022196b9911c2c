/*
 * Commands behind the Import and Export menus. CSV imports go through Import, which saves and
 * refreshes the matching page list only when the dialog reports success. Whole-competition imports
 * go through ImportCompetitions, which closes the open competition, saves, runs the import,
 * reloads the EntityLayer and opens the first competition created. FIS athlete imports can also
 * create a competition, which is opened afterwards. The KXML export writes the open competition
 * after saving pending changes.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.ImportExport;
using SelreLin.App.ImportExport.FIS;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using static System.Windows.MessageBox;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace SelreLin.App.ViewModel.Pages;

// the main window's Import and Export menus: athletes, FIS lists, seeding, hills, courses, KXML competitions and SportsAdmin files
public partial class MainViewModel
{
    /// <summary>
    /// A new resolver is built on every access, each wrapping Common.ResolveConflicts.
    /// </summary>
    private static ConflictsResolver Resolver => new(Common.ResolveConflicts);

    /// <summary>
    /// The same importer and exporter classes also take a bool argument here, passed as true in
    /// both.
    /// </summary>
    [RelayCommand]
    private void ImportAthletes() => Import(new DataCompetitorImporter(EntityLayer, true, Resolver), DataCompetitorsPageContext.FilteredCompetitors.Refresh);

    [RelayCommand]
    private void ExportAthletes() => ImportExportDialog.ShowCsvExportDialog(new DataCompetitorExporter(EntityLayer, true));

    [RelayCommand]
    private Task ImportFisAthletes() => ImportFisAthletes(false);

    [RelayCommand]
    private Task ImportFisCompetition() => ImportFisAthletes(true);

    private async Task ImportFisAthletes(bool createCompetition)
    {
        // The gender dialog preselects Male. A cancelled dialog, or a selection that is not a
        // Gender, ends the import before anything is closed or changed.
        var vm = new DropdownDialogVm(R.Gender.Get(), [Gender.Male, Gender.Female], Gender.Male);
        if (new InputDialogService().ShowDialog(R.Gender.Get(), vm) != true || vm.SelectedItem is not Gender gender)
            return;
        // the competition it makes goes into the competition tables: the open one is closed first
        if (createCompetition)
            await CloseCompetition();
        var importer = new FisAthletesImporter(EntityLayer, Resolver, gender, createCompetition);
        Import(importer, DataCompetitorsPageContext.FilteredCompetitors.Refresh);
        // A competition is opened only when the importer reports its id. FindVm may return null,
        // and OpenCompetition then does nothing.
        if (importer.ImportedCompetitionId is { } id)
            await OpenCompetition(EntityLayer.Competitions.GetModel(id)?.FindVm<CompetitionVm>());
    }

    [RelayCommand]
    private void ImportFisNames() => Import(new FisNamesImporter(EntityLayer, Resolver), DataCompetitorsPageContext.FilteredCompetitors.Refresh);

    [RelayCommand]
    private void ImportSeeding() => Import(new SeedingImporter(EntityLayer), DataCompetitorsPageContext.FilteredCompetitors.Refresh);

    [RelayCommand]
    private void ImportHills() => Import(new HillImporter(EntityLayer, Resolver), HillsPageContext.FilteredHills.Refresh);

    [RelayCommand]
    private void ExportHills() => ImportExportDialog.ShowCsvExportDialog(new HillExporter(EntityLayer));

    [RelayCommand]
    private void ImportCourses() => Import(new CourseImporter(EntityLayer, Resolver), CoursesPageContext.FilteredCourses.Refresh);

    [RelayCommand]
    private void ExportCourses() => ImportExportDialog.ShowCsvExportDialog(new CourseExporter(EntityLayer));

    /// <summary>Runs a CSV import through its dialog, saves and refreshes the list it changed.</summary>
    private void Import(ICsvImporter importer, Action refresh)
    {
        // A false dialog result skips both the save and the refresh.
        if (!ImportExportDialog.ShowCsvImportDialog(importer))
            return;
        EntityLayer.SaveChanges();
        refresh();
    }

    [RelayCommand]
    private async Task ImportCompetition()
    {
        var dialog = new OpenFileDialog { Filter = @"KXML | *.kxml", RestoreDirectory = true };
        if (dialog.ShowDialog() == DialogResult.OK)
            await ImportCompetitions(() => new KxmlImporter().Load(dialog.FileName) is { } id ? [id] : []);
    }

    [RelayCommand]
    private async Task ImportSportsAdmin()
    {
        var dialog = new OpenFileDialog { Filter = @"XML | *.xml", RestoreDirectory = true };
        if (dialog.ShowDialog() == DialogResult.OK)
            await ImportCompetitions(() => SelreLin.App.ImportExport.SportsAdmin.Import(dialog.FileName, Resolver,
                () => Show(R.MsgImportSplitClasses.Get(), R.ImportSportsAdmin.Get(), MessageBoxButton.YesNo) == MessageBoxResult.Yes));
    }

    /// <summary>Runs an import that writes through its own EntityLayer, reloads the data and opens the first competition it made.</summary>
    private async Task ImportCompetitions(Func<int[]> import)
    {
        try
        {
            // The order matters. The open competition is closed and pending edits are saved before
            // the import writes. Reload runs after it so the EntityLayer sees the new rows.
            await CloseCompetition();
            EntityLayer.SaveChanges();
            var ids = import();
            EntityLayer.Reload();
            // When no id comes back, a not-found message is shown, and the data stays reloaded
            // with no competition open.
            if (ids.Length == 0)
            {
                Show(R.MsgImportCompetitionNotFound.Get(), R.Import.Get());
                return;
            }

            // The singular message is shown for one competition and the plural for more. Only the
            // first id, ids[0], is opened.
            Show((ids.Length == 1 ? R.MsgImportCompetitionSuccess : R.MsgImportCompetitionsSuccess).Get(), R.Success.Get());
            await OpenCompetition(EntityLayer.Competitions.GetModel(ids[0])?.FindVm<CompetitionVm>());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Import competition");
            DialogUtils.ShowErrorDialog(ex, R.MsgImportError.Get());
        }
    }

    [RelayCommand]
    private void ExportCompetition()
    {
        // Without an open competition the command does nothing.
        if (CompetitionContext is not { } context)
            return;
        // The suggested file name is the competition name plus ".kxml".
        var dialog = new SaveFileDialog { Filter = @"KXML | *.kxml", RestoreDirectory = true, FileName = context.Competition.Name + ".kxml" };
        if (dialog.ShowDialog() != DialogResult.OK)
            return;
        try
        {
            // Pending changes are saved before the export runs. An export failure is logged and
            // shown instead of being thrown.
            EntityLayer.SaveChanges();
            new KxmlExporter().Export(context.Competition.Model, dialog.FileName);
            Show(R.MsgExportSuccess.Get(), R.Success.Get());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "KXML export");
            DialogUtils.ShowErrorDialog(ex, R.MsgExportError.Get());
        }
    }
}
