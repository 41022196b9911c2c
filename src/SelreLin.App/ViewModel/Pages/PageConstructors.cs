/*
 * Constructors of three page view models that each pass the CompetitionViewModel to their base and
 * then use State and VmRepo without creating them. They fill the pages' choice lists from enum
 * values and from repository collections wrapped as sorted views. They then subscribe to State and
 * related events so the pages follow later changes. JumpingPageVm and CrossCountryPageVm also take
 * starting values from what State already holds.
 */
using System.Collections.ObjectModel;
using SelreLin.App.Business;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;

namespace SelreLin.App.ViewModel.Pages;

// The page view models' constructors that CompetitionViewModel calls.
public partial class InformationPageVm
{
    public InformationPageVm(CompetitionViewModel competitionContext) : base(competitionContext)
    {
        CompetitionTypes = Enum.GetValues<CompetitionType>();
        // Gundersen shares Individual's number, so GetValues lists that value twice; Distinct
        // keeps a single entry in the list.
        CombinedFormats = Enum.GetValues<CombinedFormat>().Distinct().ToArray();
        PrologueTimingModes = Enum.GetValues<TimingMode>();
        LapTimingModes = Enum.GetValues<TimingMode>();
        CcTagModes = Enum.GetValues<CcTagMode>();
        KombiModes = Enum.GetValues<KombiMode>();
        EwoxxHeats = [];
        // WithEmpty puts a null item first as the "none" choice, so each sort key casts with as
        // and gives null for that item.
        HillItems = VmRepo.Hills.WithEmpty.WrapView(x => (x as HillVm)?.Name);
        CourseItems = VmRepo.Courses.WithEmpty.WrapView(x => (x as CourseVm)?.Name);
        MasterClassItems = VmRepo.MasterClasses.WithEmpty.WrapView(x => (x as MasterClassVm)?.DisplayName);
        TeamClassItems = VmRepo.TeamClasses.WithEmpty.WrapView(x => (x as TeamClassVm)?.Name);
        // Rounds are ordered by OrderIndex, not by name.
        Rounds = VmRepo.Rounds.WrapView(x => x.OrderIndex);
        Classes = VmRepo.Classes.WrapView(x => x.DisplayName);
        TeamClasses = VmRepo.TeamClasses.WrapView(x => x.Name);
        JumpingTeams = VmRepo.JumpingTeams.WrapView(x => x.Bib);
        MasterClasses = VmRepo.MasterClasses.WrapView(x => x.DisplayName);
        State.CompetitionTypeChanged += State_CompetitionTypeChanged;
        State.CombinedFormatChanged += State_CombinedFormatChanged;
    }
}

public partial class JumpingPageVm
{
    public JumpingPageVm(CompetitionViewModel competitionContext) : base(competitionContext)
    {
        FilteredCompetitors = new(State, x => x.Bib, nameof(CompetitorVm.Bib), includeCurrentFilter: true);
        State.CompetitionTypeChanged += State_CompetitionTypeChanged;
        State.CurrentRoundChanged += State_CurrentRoundChanged;
        State.CurrentJumpChanged += State_CurrentJumpChanged;
        State.JumpEditListener.Edited += State_JumpEdited;
        BibNumberAssigner.AssignedJumping += BibNumberAssigner_AssignedJumping;
        // Starts with the jump State already holds, or null when there is none, because the
        // CurrentJumpChanged handler only covers later changes.
        _currentJump = State.CurrentJump?.FindVm();
    }
}

public partial class CrossCountryPageVm
{
    public CrossCountryPageVm(CompetitionViewModel competitionContext) : base(competitionContext)
    {
        _timingEventSource = new ObservableCollection<TimingEventVm>();
        TimingEvents = _timingEventSource.WrapView();
        StatusFlags = Enum.GetValues<StatusFlag>();
        // All three competitor lists are keyed by CombinedBib when it is set, else by Bib.
        DefaultCompetitors = new(State, x => x.CombinedBib ?? x.Bib, combined: true);
        SplitCompetitors = new(State, x => x.CombinedBib ?? x.Bib, customFilter: FilterSplitCompetitors, combined: true);
        LapCompetitors = new(State, x => x.CombinedBib ?? x.Bib, customFilter: FilterLapCompetitors, laps: true);
        // First throws on an empty list, so HeatFilterItems and LapFilterItems must each hold at
        // least one item when this runs.
        _heatFilter = HeatFilterItems.First();
        _timingLapFilter = LapFilterItems.First();
        State.CompetitionTypeChanged += State_CompetitionTypeChanged;
        State.CombinedFormatChanged += State_CombinedFormatChanged;
        State.CurrentLapChanged += State_CurrentLapChanged;
        State.ServerHandler.ReceivedAnyTiming += ServerHandler_ReceivedAnyTiming;
        // Runs last, after both filters have starting values and every handler is attached.
        UpdateLapFilter();
    }
}
