/*
 * Presents the jumping page of a competition by mirroring the shared competition State (current
 * round, competitor and jump) as bindable properties, and by turning user commands into State
 * changes, jump model edits and recomputes. State events about round and jump changes, competition
 * type, jump edits and bib assignment arrive through the handlers below, which raise change
 * notifications or refresh the competitor filter. Focused is the entry point each time the page is
 * shown: it recomputes everything, picks a default competitor and round, and refreshes every
 * derived property. Most edit commands follow one path: open a dialog, stop unless confirmed,
 * write the jump model, then recompute from that jump. Dispose detaches the handlers from State
 * and the bib assigner.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.Net;
using SelreLin.App.Properties;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace SelreLin.App.ViewModel.Pages;

public partial class JumpingPageVm : CompetitionViewModel.CompetitionPageBase
{
    /// <summary>
    /// Cached view model of the current jump; written only through the CurrentJump setter, which
    /// raises the dependent notifications.
    /// </summary>
    private JumpVm? _currentJump;
    private bool _IsFirstCompetitor;
    private bool _IsLastCompetitor;
    /// <summary>
    /// One flag per style judge column A to E, set by UpdateInputs from the current hill's judge
    /// count.
    /// </summary>
    private bool _JudgeEnabledA;
    private bool _JudgeEnabledB;
    private bool _JudgeEnabledC;
    private bool _JudgeEnabledD;
    private bool _JudgeEnabledE;
    /// <summary>
    /// Landing judging replaces the A to E columns when the hill reports a judge count of -1, as
    /// set in UpdateInputs.
    /// </summary>
    private bool _LandingJudgingEnabled;
    private bool _LandingJudgingMode;

    public StartLightsManager StartLightsManager => State.StartLightsManager;
    public FilteredCompetitorView FilteredCompetitors { get; }
    /// <summary>
    /// Choices for the landing value input; SetLandingValue treats picking the already set value as
    /// clearing it to 0.
    /// </summary>
    public int?[] LandingValueList { get; } = [0, 20, 21, 22, 23, 24, 25];
    public StatusFlag[] StatusFlags { get; } = Enum.GetValues<StatusFlag>();
    /// <summary>
    /// Static and rebuilt on each access, so the localized strings reflect the culture at the time
    /// of the read.
    /// </summary>
    public static string[] Reasons => [ R.LiveFlagNone.Get(), R.LiveFlagMedical.Get(), R.LiveFlagCoach.Get(), R.LiveFlagOfficial.Get(), R.LiveFlagOt.Get(), R.LiveFlagTd.Get() ];
    /// <summary>
    /// Keeps only hill infos whose hill belongs to the class of at least one competitor, ordered by
    /// K point; the inner Select runs again for each hill, so cost grows with hills times
    /// competitors.
    /// </summary>
    public IEnumerable<HillInfoVm> HillsInfoUsed => Competition.Model.HillsInfo.Where(x => State.Competition.Competitors.Select(y => y.Class?.Hill).Contains(x.Hill)).FindVm().OrderBy(x => x.Hill.KPoint);
    public IEnumerable<ClassVm> ClassesUsed => Competition.Model.Classes.Where(x => State.Competition.Competitors.Select(y => y.Class).Contains(x)).FindVm().OrderBy(x => x.DisplayName);
    public IEnumerable<RoundVm> Rounds => State.Competition.RoundsOrdered.FindVm();
    /// <summary>
    /// Builds a new list on every read.
    /// </summary>
    public List<CompetitorVm> Competitors => State.ValidCompetitorsOrdered.FindVm();
    public SelreLin.App.ViewModel.Entities.ClassRoundVm? CurrentClassRound => State.CurrentClassRound?.FindVm();

    /// <summary>
    /// Setting a different jump raises notifications for every property and command whose value
    /// depends on the jump, then refreshes the judge and navigation inputs.
    /// </summary>
    public JumpVm? CurrentJump
    {
        get => _currentJump;
        private set
        {
            // Assigning an equal value returns early so no notifications are raised.
            if (value == _currentJump) return;
            _currentJump = value;

            OnPropertyChanged(nameof(CurrentJumpFinished));
            OnPropertyChanged(nameof(IsForejumper));
            OnPropertyChanged(nameof(PreviousRoundString));

            OnPropertyChanged(nameof(SetStyleACommand));
            OnPropertyChanged(nameof(SetStyleBCommand));
            OnPropertyChanged(nameof(SetStyleCCommand));
            OnPropertyChanged(nameof(SetStyleDCommand));
            OnPropertyChanged(nameof(SetStyleECommand));
            OnPropertyChanged(nameof(SetLandingValueCommand));
            OnPropertyChanged(nameof(ResetWindCommand));

            OnPropertyChanged(nameof(CurrentJump));
            SetPropertyChanged(nameof(CurrentCompetitor));
            SetPropertyChanged(nameof(CurrentClassRound));
            SetPropertyChanged(nameof(PreviousRoundString));
            // Recomputes first/last flags and judge enablement, which depend on the new jump's
            // hill and round.
            UpdateInputs();
        }
    }

    /// <summary>
    /// False when there is no current jump.
    /// </summary>
    public bool CurrentJumpFinished => CurrentJump?.Model.HasFinished(true) ?? false;
    public bool IsForejumper => CurrentJump?.Model.IsForejump == true;
    /// <summary>
    /// The getter always reads State, so this stays in sync with rounds changed elsewhere; the
    /// setter writes to State and refreshes the end and undo-end round commands.
    /// </summary>
    public RoundVm? CurrentRound
    {
        get => State.CurrentRound?.FindVm();
        set
        {
            // Equals also covers null on either side, so reselecting the same round or null does
            // nothing.
            if (Equals(CurrentRound, value)) return;
            State.SetCurrentRound(value?.Model);
            OnPropertyChanged(nameof(EndRoundCommand));
            OnPropertyChanged(nameof(UndoEndRoundCommand));
            OnPropertyChanged(nameof(CurrentRound));
        }
    }

    public CompetitorVm? CurrentCompetitor
    {
        get => State.CurrentCompetitor?.FindVm();
        set
        {
            if (Equals(CurrentCompetitor, value)) return;
            State.SetCurrentCompetitor(value?.Model);

            OnPropertyChanged(nameof(CurrentCompetitor));
        }
    }

    /// <summary>
    /// Summary of the current competitor's previous jump, e.g. round name "R1", rank 3, distance
    /// 98.46, points 120 gives "R1:  3. 98.5 m  120 p" because the "0.#" format keeps at most one
    /// decimal.
    /// </summary>
    public string? PreviousRoundString
    {
        get
        {
            // Forejumpers get no previous round line.
            if (IsForejumper) return null;

            // Reads the previous jump from State.CurrentJump rather than the cached field.
            JumpVm? PreviousJump = State.CurrentJump?.PreviousJump?.FindVm();
            if (PreviousJump == null) return null;

            // A flagged previous jump shows its status flag instead of distance and points.
            if (PreviousJump.Model.HasFlag())
                return $"{PreviousJump.RoundName}:  {PreviousJump.Status.ToFlagString()}";

            // Without points the previous jump has not been scored, so nothing is shown.
            if (PreviousJump.Points == null) return null;

            // The rank prefix is left out when no rank is set.
            string rank = PreviousJump.Rank != null ? $"{PreviousJump.Rank}. " : "";
            return $"{PreviousJump.RoundName}:  {rank}{PreviousJump.Distance ?? 0:0.#} m  {PreviousJump.Points ?? 0:0.#} p";
        }
    }

    /// <summary>
    /// Disables backward navigation; computed in UpdateInputs from State.PreviousCompetitor.
    /// </summary>
    public bool IsFirstCompetitor
    {
        get => _IsFirstCompetitor;
        private set
        {
            if (_IsFirstCompetitor == value) return;
            _IsFirstCompetitor = value;
            OnPropertyChanged(nameof(IsFirstCompetitor));
        }
    }
    public bool IsLastCompetitor
    {
        get => _IsLastCompetitor;
        private set
        {
            if (_IsLastCompetitor == value) return;
            _IsLastCompetitor = value;
            OnPropertyChanged(nameof(IsLastCompetitor));
        }
    }
    public bool JudgeEnabledA
    {
        get => _JudgeEnabledA;
        private set
        {
            if (_JudgeEnabledA == value) return;
            _JudgeEnabledA = value;
            OnPropertyChanged(nameof(JudgeEnabledA));
        }
    }
    public bool JudgeEnabledB
    {
        get => _JudgeEnabledB;
        private set
        {
            if (_JudgeEnabledB == value) return;
            _JudgeEnabledB = value;
            OnPropertyChanged(nameof(JudgeEnabledB));
        }
    }
    public bool JudgeEnabledC
    {
        get => _JudgeEnabledC;
        private set
        {
            if (_JudgeEnabledC == value) return;
            _JudgeEnabledC = value;
            OnPropertyChanged(nameof(JudgeEnabledC));
        }
    }
    public bool JudgeEnabledD
    {
        get => _JudgeEnabledD;
        private set
        {
            if (_JudgeEnabledD == value) return;
            _JudgeEnabledD = value;
            OnPropertyChanged(nameof(JudgeEnabledD));
        }
    }
    public bool JudgeEnabledE
    {
        get => _JudgeEnabledE;
        private set
        {
            if (_JudgeEnabledE == value) return;
            _JudgeEnabledE = value;
            OnPropertyChanged(nameof(JudgeEnabledE));
        }
    }
    public bool LandingJudgingEnabled
    {
        get => _LandingJudgingEnabled;
        private set
        {
            if (_LandingJudgingEnabled == value) return;
            _LandingJudgingEnabled = value;
            OnPropertyChanged(nameof(LandingJudgingEnabled));
        }
    }
    public bool LandingJudgingMode
    {
        get => _LandingJudgingMode;
        private set
        {
            if (_LandingJudgingMode == value) return;
            _LandingJudgingMode = value;
            OnPropertyChanged(nameof(LandingJudgingMode));
        }
    }

    /// <summary>
    /// Always -1; navigation commands raise a change on it so any control bound to it re-reads -1
    /// after each pick.
    /// </summary>
    public int NavigationSelectedIndex => -1;

    private void State_CompetitionTypeChanged(object? sender, EventArgs e) => FilteredCompetitors.Refresh();
    private void State_CurrentRoundChanged(object? sender, EventArgs e) => SetPropertyChanged(nameof(CurrentRound));
    /// <summary>
    /// Syncs CurrentJump, then compares the old and new jump's class and hill; moving between two
    /// competitors of the same class fires neither, while the first jump after none (old null,
    /// class set) counts as a change.
    /// </summary>
    private void State_CurrentJumpChanged(object? sender, JumpChangedEventArgs e)
    {
        CurrentJump = State.CurrentJump?.FindVm();

        bool classChanged = e.NewJump?.Competitor.Class != e.OldJump?.Competitor.Class;
        bool hillChanged = e.NewJump?.Competitor.Class?.Hill != e.OldJump?.Competitor.Class?.Hill;

        if (classChanged) ClassChanged();
        if (hillChanged) HillChanged();
    }
    /// <summary>
    /// Only edits that touch the current jump can change whether it has finished.
    /// </summary>
    private void State_JumpEdited(object? sender, TypedEditEventArgs<Jump> e)
    {
        if (State.CurrentJump == null) return;
        if (e.EditsMap.ContainsKey(State.CurrentJump)) SetPropertyChanged(nameof(CurrentJumpFinished));
    }
    /// <summary>
    /// Newly assigned bibs can change filtering and order, so the view is refreshed and the first
    /// unflagged competitor selected.
    /// </summary>
    private void BibNumberAssigner_AssignedJumping(object? sender, EventArgs e)
    {
        FilteredCompetitors.Refresh();
        ResetCompetitor();
    }

    /// <summary>
    /// Call when the page gains focus; full recompute and forejumper gates come first so the
    /// competitor and round choices below see fresh State.
    /// </summary>
    public void Focused()
    {
        State.Compute.Recompute(ComputeMode.All);
        State.UpdateForejumperGates();

        FilteredCompetitors.SearchQuery = "";
        // A forejumper stays selected; otherwise the first unflagged competitor is chosen when no
        // jump is current or the current one is no longer a valid jump.
        if (CurrentJump?.Model.IsForejump != true)
        {
            if (CurrentJump == null || !State.ValidJumpsOrdered.Contains(State.CurrentJump))
            {
                ResetCompetitor();
            }
        }
        // Defaults to the first ordered round only when none is set, so a chosen round survives
        // refocus.
        if (CurrentRound == null)
        {
            CurrentRound = Rounds.FirstOrDefault();
        }
        SetPropertyChanged(nameof(HillsInfoUsed));
        SetPropertyChanged(nameof(ClassesUsed));
        SetPropertyChanged(nameof(Rounds));
        SetPropertyChanged(nameof(CurrentRound));
        SetPropertyChanged(nameof(CurrentCompetitor));
        SetPropertyChanged(nameof(CurrentClassRound));
        SetPropertyChanged(nameof(PreviousRoundString));

        UpdateInputs();
        UpdateJudgeServerWindStatus();
        UpdateStartLights();
    }

    private void ResetCompetitor()
    {
        // Clears the current competitor when no unflagged valid competitor exists.
        State.SetCurrentCompetitor(State.NoFlagValidCompetitorsOrdered.FirstOrDefault());
    }

    [RelayCommand]
    private void PreviousCompetitor()
    {
        // At the start of the list PreviousCompetitor is null and the command does nothing.
        if (State.PreviousCompetitor != null)
            State.SetCurrentCompetitor(State.PreviousCompetitor);
    }

    [RelayCommand]
    private void NextCompetitor()
    {
        if (State.NextCompetitor != null)
            State.SetCurrentCompetitor(State.NextCompetitor);
    }

    [RelayCommand]
    private void SetForejumper()
    {
        State.SetForejumper();
    }

    [RelayCommand]
    private void ResetForejumper()
    {
        State.ResetForejumper();
    }

    [RelayCommand]
    private void ToggleDataReady()
    {
        State.StartLightsManager.DataReady = !State.StartLightsManager.DataReady;
    }

    [RelayCommand]
    private void Update()
    {
        // Recomputes only in jumping mode, unlike the full recompute in Focused.
        State.Compute.Recompute(ComputeMode.Jumping);
        FilteredCompetitors.Refresh();
    }

    private void ClassChanged()
    {
        // The list only needs refreshing on a class change when it filters by the current class.
        if (FilteredCompetitors.FilterCurrent) FilteredCompetitors.Refresh();
    }
    private void HillChanged()
    {
        UpdateJudgeServerWindStatus();
    }

    private void UpdateJudgeServerWindStatus()
    {
        MainContext.Servers.JudgeServer.RefreshWindStatus();
    }

    private void UpdateStartLights()
    {
        State.StartLightsManager.Update();
    }

    /// <summary>
    /// Judge inputs follow the current hill's judge count (0 with no hill info) and whether the
    /// current round has style scoring; e.g. 3 judges with style on enables A, B and C and disables
    /// D, E and landing judging.
    /// </summary>
    private void UpdateInputs()
    {
        SetPropertyChanged(nameof(IsFirstCompetitor));
        SetPropertyChanged(nameof(IsLastCompetitor));
        IsFirstCompetitor = State.PreviousCompetitor == null;
        IsLastCompetitor = State.NextCompetitor == null;
        int numJudges = State.CurrentHillInfo?.NumJudges ?? 0;
        bool show = CurrentRound?.Model.ActualStyleEnabled ?? false;
        JudgeEnabledA = show && numJudges >= 1;
        JudgeEnabledB = show && numJudges >= 2;
        JudgeEnabledC = show && numJudges >= 3;
        JudgeEnabledD = show && numJudges >= 4;
        JudgeEnabledE = show && numJudges >= 5;
        // A count of -1 switches to landing judging, which disables all A to E columns since every
        // count test fails.
        LandingJudgingEnabled = show && numJudges == -1;
        LandingJudgingMode = numJudges == -1;
    }

    [RelayCommand]
    private void SetStyleA(JumpVm? jump)
    {
        SetStyle(jump, 0);
    }

    [RelayCommand]
    private void SetStyleB(JumpVm? jump)
    {
        SetStyle(jump, 1);
    }

    [RelayCommand]
    private void SetStyleC(JumpVm? jump)
    {
        SetStyle(jump, 2);
    }

    [RelayCommand]
    private void SetStyleD(JumpVm? jump)
    {
        SetStyle(jump, 3);
    }

    [RelayCommand]
    private void SetStyleE(JumpVm? jump)
    {
        SetStyle(jump, 4);
    }

    /// <summary>
    /// Shows the deduction dialog prefilled from the jump and stores 20 minus the summed
    /// deductions; e.g. flight 1.5, landing 0.5, outrun empty gives total 2.0 and style 18.0.
    /// </summary>
    private void SetStyle(JumpVm? jump, int index)
    {
        const int maxStylePoints = 20;

        // A null parameter only falls back to the current jump when Ewoxx is in use.
        if (jump == null)
        {
            if (!Competition.UseEwoxx) return;
            jump = CurrentJump;
        }

        if (jump == null) return;

        var deductions = jump.Model.GetDeductions(index);
        var vm = new DeductionsDialogVm(deductions.Flight, deductions.Landing, deductions.Outrun);
        var dialog = new InputDialogService();

        // Index 2 gives 'A' + 2 = 'C' for the dialog title.
        char judge = (char)('A' + index);
        bool? result = dialog.ShowDialog($"{R.Judge.Get()} {judge}", vm);
        if (result != true) return;

        // Stays null when all three deductions are empty, so the lifted subtraction below stores a
        // null style score instead of 20.
        decimal? total = null;
        if (vm.Flight != null || vm.Landing != null || vm.Outrun != null)
        {
            total = vm.Flight.GetValueOrDefault() + vm.Landing.GetValueOrDefault() + vm.Outrun.GetValueOrDefault();
        }

        jump.Model.SetStyle(index, maxStylePoints - total, vm.Flight, vm.Landing, vm.Outrun);
        // Points depend on style scores, so results are recomputed from this jump onward.
        State.Compute.RecomputeByJump(jump.Model);
    }

    [RelayCommand]
    private void SetLandingValue(string? value)
    {
        // A null parameter means 0; any other text must parse as an int or int.Parse throws.
        SetLandingValue(value == null ? 0 : int.Parse(value));
    }

    /// <summary>
    /// Toggles the landing value: with 22 set, choosing 22 again stores 0, choosing 24 stores 24.
    /// </summary>
    private void SetLandingValue(int value)
    {
        if (CurrentJump == null) return;
        
        if (value == CurrentJump.LandingValue)
        {
            CurrentJump.LandingValue = 0;
        }
        else
        {
            CurrentJump.LandingValue = value;
        }
    }

    [RelayCommand]
    private void SetJuryGate(JumpVm? jump)
    {
        if (jump == null) return;

        // The dialog starts from the jump's current jury gate; an empty result stores null.
        NumberDialogVm<int?> vm = new NumberDialogVm<int?>(jump.JuryGate, R.Gate.Get());
        var dialog = new InputDialogService();

        if (dialog.ShowDialog(R.Jury.Get(), vm) == true)
        {
            jump.JuryGate = vm.Value;
        }
    }

    [RelayCommand]
    private void ResetCoachRequest(JumpVm? jump)
    {
        if (jump == null) return;
        // Clears the coach gate request on the computed data without starting a recompute.
        jump.Computed.CrGateRequest = null;
    }

    [RelayCommand]
    private void OverrideGate(JumpVm? jump)
    {
        if (jump == null) return;

        NumberDialogVm<int?> vm = new NumberDialogVm<int?>(jump.OverrideGate, R.Time.Get());
        var dialog = new InputDialogService();

        if (dialog.ShowDialog(R.Override.Get(), vm) == true)
        {
            jump.OverrideGate = vm.Value;
        }
    }

    [RelayCommand]
    private void ReplaceJump(JumpVm? jump)
    {
        // Replacement needs a current round for the jump tree dialog to list jumps.
        if (jump == null || State.CurrentRound == null) return;

        var vm = new JumpTreeDialogVm(State);
        var dialog = new JumpTreeDialogService();

        if (dialog.ShowDialog(R.Replace.Get(), vm) != true) return;

        Jump? replacementJump = vm.SelectedItem;
        if (replacementJump == null) return;

        CompetitorVm competitorVm = jump.Model.Competitor.FindVm();
        // Overwriting is confirmed by name before the selected jump's data is copied onto this
        // one.
        if (!DialogUtils.ShowOverwriteConfirmation(R.Replace.Get(), competitorVm.DisplayName)) return;

        jump.Model.CopyFrom(replacementJump);
        State.Compute.RecomputeByJump(jump.Model);
    }

    [RelayCommand]
    private void ResetJump(JumpVm? jump)
    {
        if (jump == null) return;

        CompetitorVm competitorVm = jump.Model.Competitor.FindVm();
        if (!DialogUtils.ShowDeleteConfirmation(R.ResetJump.Get(), competitorVm.DisplayName)) return;

        // Confirmed as a delete, then the jump is cleared and results recomputed.
        jump.Model.Reset();
        State.Compute.RecomputeByJump(jump.Model);
    }

    [RelayCommand]
    private void EwoxxResendJump(JumpVm? jump)
    {
        if (jump == null) return;
        MainContext.Servers.EwoxxClient.ResendJump(jump.Model);
    }

    [RelayCommand]
    private void EndRound()
    {
        // Ending a round stamps the current local time as its end, then tells the live server and
        // live data provider.
        if (CurrentRound == null) return;

        if (System.Windows.MessageBox.Show(R.EndRound.Get() + " '" + CurrentRound.Name + "'?", R.EndRound.Get(), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;

        try
        {
            var currentTime = DateTime.Now.ToTimeOnly();
            CurrentRound.Model.EndTime = currentTime;
            MainContext.Servers.LiveFisServer.SendEnd();
            State.LiveDataProvider.ControlInfo.OnRoundEnded(currentTime);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "End round");
        }
    }

    [RelayCommand]
    private void UndoEndRound()
    {
        if (CurrentRound == null) return;

        if (System.Windows.MessageBox.Show(R.UndoEndRound.Get() + " '" + CurrentRound.Name + "'?", R.UndoEndRound.Get(), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;

        try
        {
            CurrentRound.Model.EndTime = null;
            // Restarting a running live server makes it send updates for the reopened round.
            if (MainContext.Servers.LiveFisServer.Running) // Send updates again
            {
                MainContext.Servers.LiveFisServer.Restart();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Undo end round");
        }
    }

    [RelayCommand]
    private Task ImportEwoxxStartOrderAsync()
    {
        // View index 0 passes no round to the import; any other index uses the current round.
        var round = Settings.Default.RoundViewIndex == 0 ? null : State.CurrentRound; // use current round if focused
        return MainContext.Servers.EwoxxClient.ImportStartOrderAsync(round);
    }

    /// <summary>
    /// Logs any exception from the bib dialog chain instead of letting it reach the command.
    /// </summary>
    [RelayCommand]
    private void ShowBibDialog()
    {
        try
        {
            ShowBibDialog(null);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Bib dialog");
        }
    }
    /// <summary>
    /// An unknown bib reopens the dialog prefilled with what was typed, repeating until a
    /// competitor is found or the dialog is cancelled.
    /// </summary>
    private void ShowBibDialog(string? defaultBib)
    {
        string? bib = GetDialogBib(defaultBib);
        if (bib == null || State.CurrentRound == null) return;

        var competitor = State.Compute.Helpers.GetCompetitor(bib, State.CurrentRound);

        if (competitor == null)
        {
            ShowBibDialog(bib);
            return;
        }

        State.SetCurrentCompetitor(competitor);
    }
    private string? GetDialogBib(string? defaultBib)
    {
        var vm = new ValueDialogVm<string?>(defaultBib);
        var dialog = new InputDialogService();
        // Cancel returns null, which ends the chain in ShowBibDialog.
        return dialog.ShowDialog(R.TdBib.Get(), vm) == true ? vm.Value : null;
    }

    [RelayCommand]
    private void NavigateToCompetitor(CompetitorVm? competitor)
    {
        if (competitor == null) return;

        State.SetCurrentCompetitor(competitor.Model);
        SetPropertyChanged(nameof(NavigationSelectedIndex));
    }

    [RelayCommand]
    private void NavigateToHill(HillInfoVm? hill)
    {
        if (hill == null) return;

        // Jumps to the first unflagged valid competitor on that hill, or clears the selection when
        // there is none.
        State.SetCurrentCompetitor(State.NoFlagValidCompetitorsOrdered.FirstOrDefault(x => x.Class?.Hill == hill.Model.Hill));
        SetPropertyChanged(nameof(NavigationSelectedIndex));
    }

    [RelayCommand]
    private void NavigateToClass(ClassVm? cls)
    {
        if (cls == null) return;

        // Same as hill navigation, matched on class instead.
        State.SetCurrentCompetitor(State.NoFlagValidCompetitorsOrdered.FirstOrDefault(x => x.Class == cls.Model));
        SetPropertyChanged(nameof(NavigationSelectedIndex));
    }

    [RelayCommand]
    private void EditTimestamps(JumpVm? jumpVm)
    {
        var jump = jumpVm?.Model;
        if (jump == null) return;

        var vm = new TimestampsDialogVm(jump);
        var dialog = new InputDialogService();

        var result = dialog.ShowDialog(R.Timestamps.Get(), vm) == true;
        if (result)
        {
            // All five timestamps are copied back only on confirm, then wind flags are refreshed
            // from them; no recompute is started here.
            jump.GreenTime = vm.GreenTime;
            jump.SpeedTime = vm.SpeedTime;
            jump.SpeedTimestamp = vm.SpeedTimestamp;
            jump.LandingTimestamp = vm.LandingTimestamp;
            jump.LandingTimestampFallback = vm.LandingTimestampFallback;
            jump.UpdateWindFlags();
        }
    }

    [RelayCommand]
    private void ResetWind()
    {
        if (CurrentJump == null) return;

        if (System.Windows.MessageBox.Show(R.ResetWindConfirmation.Get(), R.ResetWind.Get(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) return;

        // After the warning confirmation the wind data is reset and results recomputed from this
        // jump.
        CurrentJump.Model.ResetWind();
        State.Compute.RecomputeByJump(CurrentJump.Model);
    }

    /// <summary>
    /// Unsubscribes every handler and detaches the filtered view before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        State.CompetitionTypeChanged -= State_CompetitionTypeChanged;
        State.CurrentRoundChanged -= State_CurrentRoundChanged;
        State.CurrentJumpChanged -= State_CurrentJumpChanged;
        State.JumpEditListener.Edited -= State_JumpEdited;
        BibNumberAssigner.AssignedJumping -= BibNumberAssigner_AssignedJumping;
        FilteredCompetitors.Detach();
        base.Dispose();
    }
}
