/*
 * Builds the report menu for the current competition and carries out each entry. GenerateItems
 * yields menu items and separators, and each item wraps its action so that any exception is logged
 * and shown in an error dialog. Report entries save pending changes, ask for settings in a dialog,
 * build the report with a shared static builder and show it either as text or as a document. The
 * CSV entry and the tournament report follow the same save, dialog and build path with their own
 * dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.Reporting;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using s = SelreLin.App.Properties.Settings;

namespace SelreLin.App.ViewModel;

internal class ReportManager
{
    /// <summary>
    /// Builders are stateless enough to be shared as statics across all instances and menu builds.
    /// </summary>
    private static readonly TextResultListReportBuilder TextResultListReportBuilder = new();
    private static readonly TextResultListTeamsReportBuilder TextResultListTeamsReportBuilder = new();
    private static readonly ClubListReportBuilder ClubListReportBuilder = new();
    private static readonly TeamListReportBuilder TeamListReportBuilder = new();
    private static readonly NationListReportBuilder NationListReportBuilder = new();
    private static readonly StartListReportBuilder StartListReportBuilder = new();
    private static readonly StartListCrotchReportBuilder StartListCrotchReportBuilder = new();
    private static readonly StartListMeasurementsReportBuilder StartListMeasurementsReportBuilder = new();
    private static readonly ResultListReportBuilder ResultListReportBuilder = new();
    private static readonly StartListTeamsReportBuilder StartListTeamsReportBuilder = new();
    private static readonly ResultListTeamsReportBuilder ResultListTeamsReportBuilder = new();
    private static readonly JudgeListReportBuilder JudgeListReportBuilder = new();
    private static readonly JudgeProtocolReportBuilder JudgeProtocolReportBuilder = new();
    private static readonly LaneListReportBuilder LaneListReportBuilder = new();
    private static readonly StartListCombinedReportBuilder StartListCombinedReportBuilder = new();
    private static readonly ResultListKombisprintReportBuilder ResultListKombisprintReportBuilder = new();
    private static readonly ResultListCombinedReportBuilder ResultListCombinedReportBuilder = new();
    private static readonly ResultListTotalReportBuilder ResultListTotalReportBuilder = new();
    private static readonly StartListLapReportBuilder StartListLapReportBuilder = new();
    private static readonly ResultListLapReportBuilder ResultListLapReportBuilder = new();
    private static readonly TournamentReportBuilder TournamentReportBuilder = new();

    private readonly CompetitionState _state;

    public ReportManager(CompetitionState state)
    {
        _state = state;
    }

    private static EntityLayer EntityLayer => EntityLayer.Instance;

    private static EntityRepository VmRepo => EntityRepository.Instance;

    /// <summary>
    /// The menu is yielded lazily, so the team setting, the equipment-control setting and the
    /// competition type are read each time it is enumerated.
    /// </summary>
    public IEnumerable<object> GenerateItems()
    {
        var isTeams = _state.Competition.EnableTeams;

        // Competition
        yield return NewItem(ClubListReportBuilder);
        yield return NewItem(TeamListReportBuilder);
        yield return NewItem(NationListReportBuilder);

        yield return new MenuSeparatorVm();

        // Start list
        yield return NewItem(isTeams ? StartListTeamsReportBuilder : StartListReportBuilder);

        if (s.Default.EnableEquipmentControl)
        {
            yield return NewItem(RExtensions.Get(R.Crotch), StartListCrotchReportBuilder);
            yield return NewItem(RExtensions.Get(R.Measurements), StartListMeasurementsReportBuilder);
        }

        // Result list
        yield return NewItem(isTeams ? ResultListTeamsReportBuilder : ResultListReportBuilder);
        yield return NewItem(isTeams ? TextResultListTeamsReportBuilder : TextResultListReportBuilder);

        yield return NewItem(RExtensions.Get(R.Results_CsvResults), CreateResultCsv);

        yield return new MenuSeparatorVm();

        // Judges
        yield return NewItem(JudgeListReportBuilder);
        yield return NewItem(JudgeProtocolReportBuilder);

        // The combined section appears only for combined competitions; its kombisprint, lap and
        // total entries depend on further competition settings.
        if (_state.Competition.Type == CompetitionType.Combined)
        {
            yield return new MenuSeparatorVm();

            // Combined competition
            yield return NewItem(StartListCombinedReportBuilder);
            yield return NewItem(ResultListCombinedReportBuilder);

            if (_state.Competition.CombinedFormat == CombinedFormat.KombiSprint)
                yield return NewItem(ResultListKombisprintReportBuilder);

            if (_state.Competition.EnableLaps)
            {
                yield return NewItem(StartListLapReportBuilder);
                yield return NewItem(ResultListLapReportBuilder);
            }

            yield return NewItem(LaneListReportBuilder);

            if (_state.Competition.CrossCountryStart)
            {
                yield return new MenuSeparatorVm();
                yield return NewItem(ResultListTotalReportBuilder);
            }
        }
    }

    /// <summary>
    /// The three NewItem overloads chain: a builder gets its default header, a header and builder
    /// become a CreateReport action, and every action is wrapped in a MenuItemVm.
    /// </summary>
    private MenuItemVm NewItem(CompetitionReportBuilder builder)
    {
        return NewItem(builder.GetDefaultHeader(_state.Competition), builder);
    }

    private MenuItemVm NewItem(string header, CompetitionReportBuilder builder)
    {
        return NewItem(header, () => { CreateReport(builder); });
    }

    private MenuItemVm NewItem(string header, Action action)
    {
        // Exceptions from any report action stop here: they are logged and shown in a dialog
        // rather than reaching the menu command.
        return new MenuItemVm(header, () =>
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Create report");
                DialogUtils.ShowErrorDialog(ex, RExtensions.Get(R.DialogCaption_CreateReport_Error));
            }
        });
    }

    private void CreateReport(CompetitionReportBuilder builder)
    {
        // Pending edits are saved first, because the report context reads its data through
        // EntityLayer.
        EntityLayer.SaveChanges();

        var service = new ReportDialogService();
        var vm = new ReportDialogVm(_state.Competition, builder);

        // Only an explicit true from the dialog creates a report; cancel or a null result leaves
        // without output.
        if (service.ShowDialog(builder.GetDefaultHeader(_state.Competition), vm) is true)
        {
            var reportArgs = vm.ReportArgs;
            var detailsInfo = reportArgs.DetailsInfo;

            var context = new CompetitionReportContext(reportArgs, EntityLayer);
            var content = builder.GetReport(context);
            // A string result goes to the text dialog and a CompetitionReportBase to a document;
            // any other result is dropped silently.
            switch (content)
            {
                case string text:
                    ShowReportText(text);
                    break;
                case CompetitionReportBase report:
                    // The signature is shown only when its option is explicitly true, while the
                    // start time is shown unless its option is explicitly false, so an unset
                    // option hides the signature but shows the time.
                    ShowReportDocument(report, detailsInfo, context.Args.GetOption(ReportOption.Signature) == true,
                        context.Args.GetOption(ReportOption.StartTime) != false);
                    break;
            }
        }
    }

    private void ShowReportText(string reportText)
    {
        var service = new TextDialogService();
        var vm = new TextDialogViewModel(reportText, _state.Competition.Name);

        service.Show(RExtensions.Get(R.Results), vm);
    }

    private void ShowReportDocument(CompetitionReportBase report, ReportDetailsInfo detailsInfo,
        bool signature, bool showTime)
    {
        var document = new ReportDocument(report, detailsInfo, signature, showTime);
        // A null details title still leaves the separator: a competition named "Cup" gives the
        // title "Cup -" after trimming.
        var title = (_state.Competition.Name + " - " + detailsInfo.Title).Trim();

        ReportCreator.CreateDocument(document, title);
    }

    private void CreateResultCsv()
    {
        EntityLayer.SaveChanges();

        var competition = _state.Competition;
        List<Class> classesResult = [];
        Round roundResult = null;

        var isTeams = competition.EnableTeams;
        var isCcFinish = competition.CrossCountryFinish;
        // The stub builder decides which settings the dialog asks for: round only for teams,
        // classes only with a cross-country finish, both otherwise; teams with a cross-country
        // finish get no settings dialog.
        CompetitionReportBuilder reportBuilder = isTeams
            ? isCcFinish ? null : new RoundReportBuilderStub()
            : isCcFinish
                ? new ClassesReportBuilderStub()
                : new ClassesRoundReportBuilderStub();

        // Without a settings dialog the export uses an empty class list and no round.
        if (reportBuilder != null)
        {
            var settingsVm = new ReportDialogVm(competition, reportBuilder);
            var service2 = new ReportDialogService();
            if (service2.ShowDialog(RExtensions.Get(R.Results_CsvResults), settingsVm) is not true)
                return;

            // Classes are taken only for individual exports and the round only when there is no
            // cross-country finish, even though the dialog may expose both.
            if (!isTeams)
                classesResult = settingsVm.SelectedClasses.Select(x => x.Model).ToList();
            if (!isCcFinish)
                roundResult = settingsVm.SelectedRound?.Model;
        }

        var vm = new CsvResultsDialogVm(_state.Competition, classesResult);
        var service = new CsvResultsDialogService();

        if (service.ShowDialog(RExtensions.Get(R.Results_CsvResults), vm) is true)
        {
            var context = new ComputeContext(competition);
            // Team and individual exports use different exporters but receive the same options,
            // context, classes and round.
            CsvResultsExporterBase csv = isTeams ? new TeamCsvResultsExporter() : new CsvResultsExporter();
            
            csv.Build(vm.Options, context, classesResult, roundResult);
            ImportExportDialog.ShowCsvExportDialog(csv);
        }
    }

    /// <summary>
    /// Static and not wrapped by NewItem, so it has its own catch that logs and shows errors in the
    /// same way.
    /// </summary>
    public static void CreateTournamentReport()
    {
        try
        {
            EntityLayer.SaveChanges();

            // Lists all competitions newest first and allows several to be selected for one
            // tournament report.
            var selection =
                new ListDialogVm<CompetitionVm>(VmRepo.Competitions.OrderByDescending(x => x.StartTime),
                    nameof(CompetitionVm.DateDisplayName), ListSelectionMode.Extended, null,
                    x => x.DateDisplayName);

            var service = new ListDialogService();
            if (service.ShowDialog(RExtensions.Get(R.Tournament), selection) is not true)
                return;

            var builder = TournamentReportBuilder;
            var common = new MultiCompetitionReportDialogVm(selection.SelectedItems, builder);

            var service2 = new InputDialogService();
            if (service2.ShowDialog(builder.GetDefaultTitle(), common) is not true)
                return;

            var reportArgs = common.ReportArgs;
            var detailsInfo = reportArgs.DetailsInfo;

            var context = new TournamentReportContext(reportArgs, EntityLayer);

            var report = new ReportDocument(builder.GetReport(context), detailsInfo, false, false);
            // A missing title falls back to an empty string before trimming.
            var title = (detailsInfo.Title ?? "").Trim();

            ReportCreator.CreateDocument(report, title);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Create report");
            DialogUtils.ShowErrorDialog(ex, RExtensions.Get(R.DialogCaption_CreateReport_Error));
        }
    }
}
