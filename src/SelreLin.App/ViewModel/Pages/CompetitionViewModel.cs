/*
 * Hosts the pages of one competition's tabs. It builds a view model for each tab and passes itself
 * to each one, so every page shares the same competition state, entity layer and repository
 * through CompetitionPageBase. Changing tabs saves pending edits, sends the user back from the
 * jumping tab when no rounds exist, and moves focus to the active page. Most commands follow one
 * pattern: show a dialog, return if it is not confirmed, recompute or save as needed, then pass an
 * importer or exporter to ImportExportDialog. Cross-country imports refresh the cross-country page
 * when they succeed, and Dispose disposes every page before the base.
 */
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using static SelreLin.App.Computation.ComputeHelpers;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport;
using SelreLin.App.ImportExport.FIS;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using static SelreLin.Core.ImportExport.SportsAdmin;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using static System.Windows.MessageBox;
using static System.Windows.Threading.Dispatcher;
using Settings = SelreLin.App.Properties.Settings;

namespace SelreLin.App.ViewModel.Pages
{
    public partial class CompetitionViewModel : ViewModelBase
    {
        /// <summary>
        /// Repository singleton that the pages read through CompetitionPageBase.VmRepo instead of
        /// looking it up again.
        /// </summary>
        private readonly EntityRepository _vmRepo;
        /// <summary>
        /// Holds the competition model, its entity layer and its compute results; the nested page
        /// base reads this private field directly.
        /// </summary>
        private readonly CompetitionState _state;
        private readonly EntityLayer _entityLayer;
        /// <summary>
        /// Zero-based index counted from MainViewModel.Tab.CompetitionInfo, not a Tab value itself.
        /// </summary>
        private int _competitionTabIndex;

        /// <summary>
        /// All fields and Competition must be set before any page view model is created, because
        /// CompetitionPageBase's constructor copies them from this instance.
        /// </summary>
        public CompetitionViewModel(MainViewModel mainContext, CompetitionState state)
        {
            MainContext = mainContext;
            _vmRepo = EntityRepository.Instance;
            _state = state;
            _entityLayer = state.EntityLayer;
            // The null-forgiving operator assumes FindVm returns a view model for the state's
            // competition model.
            Competition = state.Competition.FindVm<CompetitionVm>()!;
            InformationPageContext = new InformationPageVm(this);
            ClassesPageContext = new ClassesPageVm(this);
            LapsPageContext = new LapsPageVm(this);
            OfficialsPageContext = new OfficialsPageVm(this);
            CompetitorsPageContext = new CompetitorsPageVm(this);
            JumpingPageContext = new JumpingPageVm(this);
            CrossCountryPageContext = new CrossCountryPageVm(this);
        }

        public MainViewModel MainContext { get; }
        public InformationPageVm InformationPageContext { get; }
        public ClassesPageVm ClassesPageContext { get; }
        public LapsPageVm LapsPageContext { get; }
        public OfficialsPageVm OfficialsPageContext { get; }
        public CompetitorsPageVm CompetitorsPageContext { get; }
        public JumpingPageVm JumpingPageContext { get; }
        public CrossCountryPageVm CrossCountryPageContext { get; }
        public CompetitionVm Competition { get; }

        /// <summary>
        /// Index 0 is the information tab; adding Tab.CompetitionInfo turns an index back into a
        /// Tab value.
        /// </summary>
        public int CompetitionTabIndex
        {
            get => _competitionTabIndex;
            set
            {
                if (_competitionTabIndex == value)
                    return;
                // Edits made on the page being left are saved before the switch, including a
                // switch that the no-rounds check below later redirects.
                _entityLayer.SaveChanges();
                // The new index still becomes the jumping tab and gets focus first; the deferred
                // callback then shows the message and switches back to the information tab through
                // SetTab.
                if (value + (int)MainViewModel.Tab.CompetitionInfo == (int)MainViewModel.Tab.CompetitionJumping &&
                    !_state.Competition.RoundsOrdered.Any())
                {
                    // Needs to be delayed so the UI has time to update before displaying the modal
                    CurrentDispatcher.BeginInvoke(() =>
                    {
                        Show(R.CompetitionNoRounds.Get(), R.CompetitionNoRoundsTitle.Get());
                        SetTab(MainViewModel.Tab.CompetitionInfo);
                    });
                }

                // FocusCurrentTab reads CompetitionTabIndex, so the field must be updated before
                // it runs.
                _competitionTabIndex = value;
                OnPropertyChanged(nameof(CompetitionTabIndex));
                FocusCurrentTab();
            }
        }

        /// <summary>
        /// Converts a Tab into the relative index. For example, a tab three positions after
        /// CompetitionInfo gives index 3. Requests for the cross-country tab are ignored unless the
        /// competition is Combined.
        /// </summary>
        public void SetTab(MainViewModel.Tab tab)
        {
            if (tab == MainViewModel.Tab.CompetitionCrossCountry && Competition.Type != CompetitionType.Combined)
                return;
            CompetitionTabIndex = (int)tab - (int)MainViewModel.Tab.CompetitionInfo;
        }

        public void Focused() => FocusCurrentTab();

        /// <summary>
        /// The information tab and any unmatched value have no case, so nothing gets focus for
        /// them.
        /// </summary>
        private void FocusCurrentTab()
        {
            switch ((MainViewModel.Tab)(CompetitionTabIndex + (int)MainViewModel.Tab.CompetitionInfo))
            {
                case MainViewModel.Tab.CompetitionClasses:
                    ClassesPageContext.Focused();
                    break;
                case MainViewModel.Tab.CompetitionLaps:
                    LapsPageContext.Focused();
                    break;
                case MainViewModel.Tab.CompetitionOfficials:
                    OfficialsPageContext.Focused();
                    break;
                case MainViewModel.Tab.CompetitionAthletes:
                    CompetitorsPageContext.Focused();
                    break;
                case MainViewModel.Tab.CompetitionJumping:
                    JumpingPageContext.Focused();
                    break;
                case MainViewModel.Tab.CompetitionCrossCountry:
                    CrossCountryPageContext.Focused();
                    break;
            }
        }

        /// <summary>
        /// Changes are saved after the dialog closes, whatever the dialog result.
        /// </summary>
        [RelayCommand]
        private void EditClassBibs()
        {
            var vm = new ClassBibsDialogVm(_state.Competition);
            new ClassBibsDialogService().ShowDialog(R.TitleClassBibs.Get(), vm);
            _entityLayer.SaveChanges();
        }

        [RelayCommand]
        private void ShowMissingBibs() => ShowMissingBibsInternal(false);

        [RelayCommand]
        private void ShowMissingBibsCombined() => ShowMissingBibsInternal(true);

        /// <summary>
        /// Passes the dialog only the bib numbers whose Combined flag matches the requested kind.
        /// The edited list and the same flag go back to the entity layer only when the dialog
        /// returns true.
        /// </summary>
        private void ShowMissingBibsInternal(bool combined)
        {
            var vm = new MissingBibsDialogVm(_state.Competition.MissingBibs
                .Where(x => x.Combined == combined)
                .Select(x => x.Number)
                .ToArray());
            var dialog = new InputDialogService();
            var caption = combined ? R.CcMissingCombinedBibs.Get() : R.CcMissingBibs.Get();
            if (dialog.ShowDialog(caption, vm) != true)
                return;
            _entityLayer.UpdateMissingBibs(_state.Competition, vm.Bibs, combined);
        }

        /// <summary>
        /// Copies setup from another competition. The picker lists every competition except the
        /// current one, newest start time first, with single selection. Option checkboxes start
        /// from the options saved in user settings.
        /// </summary>
        [RelayCommand]
        private void CopyCompetitionSetup()
        {
            var listDialog = new ListDialogService();
            var listVm = new ListDialogVm<CompetitionVm>(
                _vmRepo.Competitions.Where(x => x.Model != _state.Competition)
                    .OrderByDescending(x => x.StartTime), "DateDisplayName", ListSelectionMode.Single, null,
                x => x.DateDisplayName);
            if (listDialog.ShowDialog(R.CopySetupTitle.Get(), listVm) != true)
                return;
            try
            {
                var optionsVm = new CopySetupDialogVm(LoadCopyOptions());
                var inputDialog = new InputDialogService();
                if (inputDialog.ShowDialog(R.ButtonCopy.Get(), optionsVm) != true)
                    return;
                // The chosen options are saved before the copy runs, so they are remembered even
                // if copying throws.
                SaveCopyOptions(optionsVm.GetSelectedOptions());
                var options = optionsVm.Options;
                // Having no selected item throws here, and the catch below logs it and shows it as
                // a copy error.
                var other = listVm.SelectedItem?.Model ?? throw new InvalidOperationException();
                var copier = new CompetitionCopier(options, _state, other);
                copier.CopySetup();
                // After copying, results are recomputed, competitor rounds are re-sorted and the
                // cross-country competitor list is marked dirty so that page reloads it.
                _state.Compute.Recompute(ComputeMode.All);
                _vmRepo.SortCompetitorRounds();
                CrossCountryPageContext.CompetitorsDirty = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Copying competition setup");
                DialogUtils.ShowErrorDialog(ex, R.ButtonCopy.Get());
            }
        }

        /// <summary>
        /// Reimports competitors from a SportsAdmin XML file. A null parse result is reported as
        /// "no competitors found". Any exception is logged and shown as a reimport error.
        /// </summary>
        [RelayCommand]
        private void ReimportSportsAdminCompetitors()
        {
            try
            {
                var dialog = new System.Windows.Forms.OpenFileDialog { Filter = @"XML | *.xml", RestoreDirectory = true };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // The fully qualified name selects the App-layer SportsAdmin class, not the Core
                // SportsAdmin whose members are imported statically above.
                var saCompetition = SelreLin.App.ImportExport.SportsAdmin.ImportCompetition(dialog.FileName,
                    Competition.StartTime);
                if (saCompetition == null)
                {
                    Show(R.CompetitorsNoneFound.Get(), R.CompetitorsReimportTitle.Get());
                    return;
                }

                var vm = new ReimportDialogVm(saCompetition, _state.Competition);
                var inputDialog = new InputDialogService();
                if (inputDialog.ShowDialog(R.CompetitorsReimport.Get(), vm) != true)
                    return;
                // Abort if user choose to not make changes and cancelled the overwrite confirmation
                if (!vm.KeepExisting && !PromptImportDeleteAllAthletes())
                    return;

                // Only the classes picked in the dialog are imported. The existing-competitor and
                // functionary choices and the shared conflict resolver decide how clashes with
                // current data are handled.
                SelreLin.App.ImportExport.SportsAdmin.ImportCompetitors(
                    saCompetition,
                    vm.SelectedClasses,
                    _entityLayer,
                    Competition.Model,
                    vm.KeepExisting,
                    vm.ImportFunctionaries,
                    new ConflictsResolver(Common.ResolveConflicts));
                // Switches to the athletes tab after a successful import so the user sees the
                // result.
                SetTab(MainViewModel.Tab.CompetitionAthletes);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reimporting competitors");
                DialogUtils.ShowErrorDialog(ex, R.CompetitorsReimportError.Get());
            }
        }

        [RelayCommand]
        private void ExportCompetitors()
        {
            // Recomputing first makes sure the exported rows reflect current results.
            _state.Compute.Recompute(ComputeMode.All);
            ImportExportDialog.ShowCsvExportDialog(new CompetitorExporter(_state.Competition));
        }

        [RelayCommand]
        private void ImportCompetitors()
        {
            // When the user chooses not to keep existing competitors, the overwrite prompt must
            // also be answered Yes before the CSV dialog opens.
            var vm = new ImportCompetitorsDialogVm();
            var dialog = new InputDialogService();
            if (dialog.ShowDialog(R.CompetitorsImport.Get(), vm) != true)
                return;
            // Abort if user choose to not make changes and cancelled the overwrite confirmation
            if (!vm.KeepExisting && !PromptImportDeleteAllAthletes())
                return;

            var conflictResolver = new ConflictsResolver(Common.ResolveConflicts);
            if (!ImportExportDialog.ShowCsvImportDialog(
                new CompetitorImporter(_entityLayer, _state.Competition, vm.KeepExisting, conflictResolver)))
                return;
            // Recomputes only when the CSV import dialog reports success.
            _state.Compute.Recompute(ComputeMode.All);
        }

        /// <summary>
        /// This and the five import commands that follow build the same CrossCountryImporter with
        /// exactly one flag set. Each refreshes the cross-country page through its UpdateCommand
        /// only when the CSV dialog returns true.
        /// </summary>
        [RelayCommand]
        private void ImportCombinedBibs()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: true,
                    importStartTimes: false,
                    importTimeDifferences: false,
                    importFinishTimes: false,
                    importRunTimes: false,
                    importTags: false)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        /// <summary>
        /// Only the tags flag is true, so the importer reads tags and leaves bibs and times alone.
        /// </summary>
        [RelayCommand]
        private void ImportTags()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: false,
                    importStartTimes: false,
                    importTimeDifferences: false,
                    importFinishTimes: false,
                    importRunTimes: false,
                    importTags: true)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        [RelayCommand]
        private void ImportStartTimes()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: false,
                    importStartTimes: true,
                    importTimeDifferences: false,
                    importFinishTimes: false,
                    importRunTimes: false,
                    importTags: false)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        [RelayCommand]
        private void ImportTimeDifferences()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: false,
                    importStartTimes: false,
                    importTimeDifferences: true,
                    importFinishTimes: false,
                    importRunTimes: false,
                    importTags: false)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        [RelayCommand]
        private void ImportFinishTimes()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: false,
                    importStartTimes: false,
                    importTimeDifferences: false,
                    importFinishTimes: true,
                    importRunTimes: false,
                    importTags: false)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        /// <summary>
        /// Only the run times flag is true. The refresh step is the same as for the other
        /// cross-country imports.
        /// </summary>
        [RelayCommand]
        private void ImportRunTimes()
        {
            if (ImportExportDialog.ShowCsvImportDialog(new CrossCountryImporter(
                    _state.Competition,
                    importCombinedBibs: false,
                    importStartTimes: false,
                    importTimeDifferences: false,
                    importFinishTimes: false,
                    importRunTimes: true,
                    importTags: false)))
                CrossCountryPageContext.UpdateCommand.Execute(null);
        }

        [RelayCommand]
        private void ExportCombined()
        {
            // Recomputing first makes sure the combined export uses current results.
            _state.Compute.Recompute(ComputeMode.All);
            ImportExportDialog.ShowCsvExportDialog(new CrossCountryExporter(_state.Competition));
        }

        /// <summary>
        /// Exports start clock data. A LapIndex of -1 exports by class from each competitor's
        /// combined fields; any other value exports the laps with that order index. Exceptions are
        /// only logged and show no dialog.
        /// </summary>
        [RelayCommand]
        private void ExportStartClock()
        {
            try
            {
                var dialog = new StartClockFileDialogVm(_state.Compute);
                var inputDialog = new InputDialogService();
                if (inputDialog.ShowDialog(R.CcJumpStartClock.Get(), dialog) != true)
                    return;
                _state.Compute.Recompute(ComputeMode.All);
                if (dialog.LapIndex == -1)
                {
                    var competitors = dialog.SelectedClasses
                        .SelectMany(x => x.Competitors)
                        .ToList();
                    // The property pattern matches when the model is null or when any of bib,
                    // start time or gate is null. Any such competitor raises a warning, and the
                    // export continues only if the user answers Yes.
                    if (competitors.Any(x => x.Model is not { CombinedBib: not null, CombinedStartTime: not null, CombinedGate: not null }) &&
                        Show(R.CcJumpStartClockMissing.Get(), R.ErrorTitleWarning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return;
                    ImportExportDialog.ShowExportDialog(
                        new StartClockExporter(competitors, dialog.SplitByLane));
                }
                else
                {
                    // Takes at most one lap per combined competitor, the first with the chosen
                    // order index. Competitors without that lap are dropped, and so are laps whose
                    // computed result is not valid.
                    var laps = _state.Competition.CombinedCompetitors
                        .Select(x => x.Laps.FirstOrDefault(l => l.OrderIndex == dialog.LapIndex))
                        .WhereNotNull()
                        .Where(x => _state.Compute[x].IsValid)
                        .ToList();
                    // Uses the same missing-data warning as the class branch, but checks the lap's
                    // own bib, start time and gate.
                    if (laps.Any(x => x is not { Bib: not null, StartTime: not null, Gate: not null }) &&
                        Show(R.CcJumpStartClockMissing.Get(), R.ErrorTitleWarning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return;
                    ImportExportDialog.ShowExportDialog(new StartClockExporter(_state.Compute, laps,
                        dialog.SplitByLane));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Export start clock");
            }
        }

        [RelayCommand]
        private void ExportEtiming()
        {
            // Each of the three result exports below recomputes all results before its CSV dialog
            // opens.
            _state.Compute.Recompute(ComputeMode.All);
            ImportExportDialog.ShowCsvExportDialog(new EtimingExporter(_state));
        }

        [RelayCommand]
        private void ExportElittiming()
        {
            _state.Compute.Recompute(ComputeMode.All);
            ImportExportDialog.ShowCsvExportDialog(new ElittimingExporter(_state));
        }

        [RelayCommand]
        private void ExportEwoxxCcResults()
        {
            _state.Compute.Recompute(ComputeMode.All);
            ImportExportDialog.ShowCsvExportDialog(new EwoxxCcResultsExporter(_state));
        }

        /// <summary>
        /// Imports a start list into one class chosen in the dialog. A cancelled dialog or an empty
        /// selection returns without importing. Results are not recomputed here afterwards.
        /// </summary>
        [RelayCommand]
        private void ImportEwoxxCcStartList()
        {
            var vm = new ClassSelectionDialogVm(Competition.Model, InformationPageContext.AddClassFind);
            var dialog = new InputDialogService();
            if (dialog.ShowDialog(R.ButtonSelectClass.Get(), vm) != true || vm.Class is not { } vmClass)
                return;
            ImportExportDialog.ShowCsvImportDialog(
                new EwoxxCcStartListImporter(_state, vmClass.Model, new ConflictsResolver(Common.ResolveConflicts)));
        }

        /// <summary>
        /// Builds and saves a FIS XML result file. FisXmlException carries builder messages that
        /// are shown in a text dialog. Any other exception is logged and shown as an error.
        /// </summary>
        [RelayCommand]
        private void ExportFis()
        {
            try
            {
                var dialog = new FisXmlDialogVm(_state.Competition);
                if (new FisXmlDialogService().ShowDialog(R.FisXmlTitle.Get(), dialog) != true)
                    return;
                // && binds tighter than ||, so this fails when the codex is missing, or when both
                // the individual and the team class are null.
                if (!dialog.Codex.HasValue || dialog.Class == null &&
                    dialog.TeamClass == null)
                {
                    DialogUtils.ShowErrorDialog(R.FisXmlError.Get());
                    return;
                }

                // Jury and Members both come from GetMembers, selected by its boolean argument.
                var settings = new FisXmlSettings
                {
                    Sector = dialog.Sector,
                    Gender = dialog.Gender,
                    Season = dialog.Season,
                    Codex = dialog.Codex.Value,
                    Nation = dialog.Nation,
                    Category = dialog.Category,
                    Discipline = dialog.Discipline,
                    Type = dialog.Type,
                    Hill = dialog.Hill,
                    Plastic = dialog.Plastic,
                    Jury = dialog.GetMembers(true),
                    Members = dialog.GetMembers(false)
                };
                // Results for the XML come from a new ComputeContext built from the competition
                // model, not from _state.Compute.
                var resultsProvider = new ComputeContext(_state.Competition);
                // IsTeams chooses which selected class, team or individual, the document is built
                // for.
                var fisXml = dialog.IsTeams
                    ? new FisXml(resultsProvider, settings, dialog.TeamClass!.Model)
                    : new FisXml(resultsProvider, settings, dialog.Class!.Model);
                fisXml.Build();
                // Errors stop the export before the save dialog opens. Messages of other levels do
                // not stop it.
                if (fisXml.Messages.Any(x => x.Level == FisXml.LogLevel.Error))
                {
                    ShowFisXmlMessages(fisXml.Messages);
                    DialogUtils.ShowErrorDialog(R.FisXmlError.Get());
                    return;
                }

                // The default file name joins nation and codex. For example, nation AB and codex
                // 1234 give AB1234.xml.
                var fileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    Filter = @"XML | *.xml",
                    RestoreDirectory = true,
                    FileName = settings.Nation + settings.Codex + ".xml"
                };
                if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                fisXml.Export(fileDialog.FileName);
                // Messages that remain after a successful export, such as warnings, are shown
                // before the success notice.
                if (fisXml.Messages.Any())
                    ShowFisXmlMessages(fisXml.Messages);
                Show(R.FisXmlSuccess.Get(), R.DialogSuccessTitle.Get());
            }
            catch (FisXml.FisXmlException ex)
            {
                ShowFisXmlMessages(ex.Messages);
                DialogUtils.ShowErrorDialog(R.FisXmlError.Get());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "FIS XML export");
                DialogUtils.ShowErrorDialog(ex, R.FisXmlError.Get());
            }
        }

        /// <summary>
        /// Groups messages by level, highest level value first. Each group gets a bracketed header,
        /// then its messages in sorted order with a dash in front of each, then a blank line.
        /// </summary>
        private void ShowFisXmlMessages(IEnumerable<FisXml.LogMessage> messages)
        {
            var sb = new StringBuilder();
            foreach (var group in messages.GroupBy(x => x.Level).OrderByDescending(x => x.Key))
            {
                sb.Append($"[{group.Key.ToString()}]\n");
                sb.Append(string.Join("\n", group.Select(x => "- " + x.Message).Order()));
                sb.Append("\n\n");
            }

            var vm = new TextDialogViewModel(sb.ToString());
            new TextDialogService().Show(R.FisXmlTitle.Get(), vm);
        }

        [RelayCommand]
        private void ExportCupData()
        {
            // Once the dialog is confirmed, results are recomputed and pending changes saved
            // before the exporter reads the compute results.
            var dialog = new CupDataDialogVm(_state.Competition);
            if (new CupDataDialogService().ShowDialog(R.FisCupData.Get(), dialog) != true)
                return;

            _state.Compute.Recompute(ComputeMode.All);
            _entityLayer.SaveChanges();
            ImportExportDialog.ShowCsvExportDialog(new CupDataExporter(
                _state.Compute,
                dialog.ModeCc,
                dialog.CupTypeRc));
        }

        /// <summary>
        /// No is the default button, so the method returns true only on an explicit Yes.
        /// </summary>
        private static bool PromptImportDeleteAllAthletes() =>
            Show(R.CompetitorsOverwritePrompt.Get(), R.ErrorTitleWarning.Get(), MessageBoxButton.YesNo,
                MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;

        /// <summary>
        /// A copy-options setting that was never saved comes back as null, which is turned into an
        /// empty array.
        /// </summary>
        private static string[] LoadCopyOptions()
        {
            var values = Settings.Default.CopyOptions;
            return values == null ? Array.Empty<string>() : values.Cast<string>().ToArray();
        }

        /// <summary>
        /// Replaces the stored collection and saves the settings right away, so the choice survives
        /// a restart.
        /// </summary>
        private static void SaveCopyOptions(string[] options)
        {
            var values = new StringCollection();
            values.AddRange(options);
            Settings.Default.CopyOptions = values;
            Settings.Default.Save();
        }

        /// <summary>
        /// Each page view model is disposed before the base class.
        /// </summary>
        public override void Dispose()
        {
            InformationPageContext.Dispose();
            ClassesPageContext.Dispose();
            LapsPageContext.Dispose();
            OfficialsPageContext.Dispose();
            CompetitorsPageContext.Dispose();
            JumpingPageContext.Dispose();
            CrossCountryPageContext.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Nesting lets page view models read this class's private _state and _vmRepo, so every
        /// page works on the same instances. The suppression covers the PascalCase names of the
        /// protected fields.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public abstract class CompetitionPageBase : ViewModelBase
        {
            protected readonly CompetitionViewModel CompetitionContext;
            protected readonly EntityRepository VmRepo;
            protected readonly EntityLayer EntityLayer;

            /// <summary>
            /// Depends on competitionContext having finished setting its fields, as the outer
            /// constructor's order guarantees.
            /// </summary>
            protected CompetitionPageBase(CompetitionViewModel competitionContext)
            {
                MainContext = competitionContext.MainContext;
                Competition = competitionContext.Competition;
                State = competitionContext._state;
                CompetitionContext = competitionContext;
                VmRepo = competitionContext._vmRepo;
                EntityLayer = State.EntityLayer;
            }

            public MainViewModel MainContext { get; }
            public CompetitionVm Competition { get; }
            public CompetitionState State { get; }
        }
    }
}
