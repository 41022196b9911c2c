/*
 * View model for the cross-country page. It switches between three filtered competitor views
 * (default, split and lap) based on the selected lap filter. It also exposes commands that assign
 * bibs, set start times, update gates, copy tags to bibs and clean up laps, and it keeps a bounded
 * log of timing events from the server handler. Most data-changing commands follow the same order:
 * work through State.Compute, save through State.EntityLayer, then refresh the current view.
 * Focused resynchronises filters, device properties and derived flags when the page is shown, and
 * Dispose unsubscribes the four state and server handlers and detaches every view.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.Timing;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.Timing;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SelreLin.App.ViewModel.Pages {
    public partial class CrossCountryPageVm : CompetitionViewModel.CompetitionPageBase {
        /// <summary>
        /// Caps both how many events are taken from one incoming batch and how many entries
        /// _timingEventSource keeps in total.
        /// </summary>
        private const int MaxLogEvents = 100;

        /// <summary>
        /// Only changed inside the dispatcher callback in ServerHandler_ReceivedAnyTiming, where
        /// new entries are appended and the oldest are trimmed from the front.
        /// </summary>
        private readonly ObservableCollection<TimingEventVm> _timingEventSource;
        /// <summary>
        /// Set by the competition type and format handlers. Focused refreshes the current view once
        /// and clears it, so those changes are not re-rendered while the page is hidden.
        /// </summary>
        private bool _competitorsDirty;
        private FilteredCompetitorView _currentCompetitorView;
        /// <summary>
        /// After UpdateLapFilter, exactly one of these three flags is true. Default is used when
        /// the null-valued filter item is selected, lap when a lap is selected and laps are
        /// enabled, and split otherwise.
        /// </summary>
        private bool _showDefaultView;
        private bool _showSplitView;
        private bool _showLapView;
        private FilterObject _lapFilter;
        private FilterObject _timingLapFilter;
        private FilterObject _heatFilter;

        public bool CompetitorsDirty {
            get => _competitorsDirty;
            set {
                if (_competitorsDirty == value) {
                    return;
                }
                _competitorsDirty = value;
                OnPropertyChanged(nameof(CompetitorsDirty));
            }
        }

        public FilteredCompetitorView DefaultCompetitors { get; }

        public FilteredCompetitorView SplitCompetitors { get; }

        public FilteredCompetitorView LapCompetitors { get; }

        /// <summary>
        /// Also notifies the command properties, so bindings re-read them whenever the active view
        /// changes.
        /// </summary>
        public FilteredCompetitorView CurrentCompetitorView {
            get => _currentCompetitorView;
            private set {
                if (Equals(_currentCompetitorView, value)) {
                    return;
                }

                _currentCompetitorView = value;
                OnPropertyChanged(nameof(UpdateCommand));
                OnPropertyChanged(nameof(AssignBibCommand));
                OnPropertyChanged(nameof(SetStartTimesCommand));
                OnPropertyChanged(nameof(CleanupLapsCommand));
                OnPropertyChanged(nameof(CurrentCompetitorView));
            }
        }

        public ViewWrapper<TimingEventVm> TimingEvents { get; }

        public StatusFlag[] StatusFlags { get; }

        /// <summary>
        /// Builds a new array of localized strings on every read.
        /// </summary>
        public string[] Reasons => new string[] { R.Malfunction.Get(), R.NoFinishTime.Get(), R.NoStartTime.Get(), R.NoLapTime.Get(), R.Disqualified.Get() };

        /// <summary>
        /// CanUpdateBibs, CanUpdateStartTimes and CanUpdateLanes are derived from this flag, so
        /// their notifications are raised here too.
        /// </summary>
        public bool ShowDefaultView {
            get => _showDefaultView;
            private set {
                if (_showDefaultView == value) {
                    return;
                }

                _showDefaultView = value;
                OnPropertyChanged(nameof(CanUpdateBibs));
                OnPropertyChanged(nameof(CanUpdateStartTimes));
                OnPropertyChanged(nameof(CanUpdateLanes));
                OnPropertyChanged(nameof(ShowDefaultView));
            }
        }

        public bool ShowSplitView {
            get => _showSplitView;
            private set {
                if (_showSplitView == value) {
                    return;
                }

                _showSplitView = value;
                OnPropertyChanged(nameof(ShowSplitView));
            }
        }

        /// <summary>
        /// Several derived flags and commands depend on the lap view, so each of them is notified
        /// when it changes.
        /// </summary>
        public bool ShowLapView {
            get => _showLapView;
            private set {
                if (_showLapView == value) {
                    return;
                }

                _showLapView = value;
                OnPropertyChanged(nameof(CanUpdateBibs));
                OnPropertyChanged(nameof(CanUpdateHeats));
                OnPropertyChanged(nameof(CanUpdateLanes));
                OnPropertyChanged(nameof(AssignBibCommand));
                OnPropertyChanged(nameof(SetStartTimesCommand));
                OnPropertyChanged(nameof(UpdateGatesCommand));
                OnPropertyChanged(nameof(ShowLapView));
            }
        }

        public bool CanUpdateBibs => ShowDefaultView || ShowLapView;

        public bool CanUpdateStartTimes => ShowDefaultView && Competition.Model.EnableCombinedStartFinish;

        public bool CanUpdateHeats => ShowLapView;

        /// <summary>
        /// &amp;&amp; binds tighter than ||. This is true in the default view with combined
        /// start/finish enabled, or in the lap view with lap timing start/finish enabled.
        /// </summary>
        public bool CanUpdateLanes => ShowDefaultView && Competition.Model.EnableCombinedStartFinish || ShowLapView && Competition.EnableLapTimingStartFinish;

        /// <summary>
        /// True when laps are disabled, or when the displayed lap index equals the lap index the
        /// server handler is timing.
        /// </summary>
        public bool LapIndexSynced => !Competition.Model.EnableLaps || State.CurrentLapIndex == State.ServerHandler.TimingLapIndex;

        /// <summary>
        /// Yields a null-valued item first (overall, or exclude laps), then one item per lap order.
        /// For example, a max order of 2 yields null, 0, 1 and 2, labelled 1 to 3. New FilterObject
        /// instances are created on every enumeration.
        /// </summary>
        public IEnumerable<FilterObject> LapFilterItems {
            get {
                bool enableLaps = State.Competition.EnableLaps;
                yield return new FilterObject(null, enableLaps ? R.ExcludeLaps.Get() : R.Overall.Get());
                int maxOrder = State.Competition.GetMaxLapOrder();
                for (int i = 0; i <= maxOrder; i++) {
                    string displayText = $"{(enableLaps ? R.Lap.Get() : R.Course.Get())} {i + 1}";
                    yield return new FilterObject(i, displayText);
                }
            }
        }

        public FilterObject LapFilter {
            get => _lapFilter;
            set {
                if (_lapFilter == value)
                    return;

                _lapFilter = value;
                OnPropertyChanged(nameof(LapFilter));

                // A null selection, or a value that is not an int, maps to -1.
                int lap = (value?.Value as int?) ?? -1;
                State.SetCurrentLapIndex(lap);
            }
        }

        public FilterObject TimingLapFilter {
            get => _timingLapFilter;
            set {
                if (_timingLapFilter == value)
                    return;

                _timingLapFilter = value;
                OnPropertyChanged(nameof(TimingLapFilter));

                // Sends the selected lap to the server handler for timing. A null or non-int value
                // becomes -1, and LapIndexSynced is re-evaluated because it compares this index
                // with the displayed lap.
                int lap = (_timingLapFilter?.Value as int?) ?? -1;
                State.ServerHandler.TimingLapIndex = lap;
                SetPropertyChanged(nameof(LapIndexSynced));
            }
        }

        /// <summary>
        /// Yields the null "all" item followed by heats 1 to 5; the heat count is fixed at 5.
        /// </summary>
        public IEnumerable<FilterObject> HeatFilterItems {
            get {
                yield return new FilterObject(null, R.All.Get());
                const int heats = 5;
                for (int i = 1; i <= heats; i++) {
                    yield return new FilterObject(i, $"{R.Heat.Get()} {i}");
                }
            }
        }

        public FilterObject HeatFilter {
            get => _heatFilter;
            set {
                if (_heatFilter == value)
                    return;

                _heatFilter = value;
                OnPropertyChanged(nameof(HeatFilter));

                // FilterLapCompetitors reads HeatFilter, so only the lap view needs refreshing.
                LapCompetitors.Refresh();
            }
        }

        #region Commands

        [RelayCommand]
        private void Update() {
            // Recomputes cross-country results before refreshing, so the view shows updated
            // values.
            State.Compute.Recompute(ComputeMode.CrossCountry);
            CurrentCompetitorView.Refresh();
        }

        [RelayCommand]
        private void AssignBib() {
            // With combined teams, it switches to the information tab and queues team bib
            // assignment through BeginInvoke, which runs it on the dispatcher after this call
            // returns.
            if (Competition.Model.EnableCombinedTeams) {
                MainContext.SetTab(MainViewModel.Tab.CompetitionInfo);
                Application.Current.Dispatcher.BeginInvoke(() => CompetitionContext.InformationPageContext.AssignTeamCcBibs());
            } else if (ShowLapView) {
                AssignLapsBibs();
            } else {
                AssignBibs();
            }
            State.EntityLayer.SaveChanges();
        }

        private void AssignBibs() {
            // The first method is Random for a cross-country start and Points otherwise.
            // StartTimes is added only with combined start/finish, and CopyJumping is always last.
            List<AssignmentMethod> methods = new() { Competition.Model.CrossCountryStart ? AssignmentMethod.Random : AssignmentMethod.Points };
            if (Competition.EnableCombinedStartFinish) {
                methods.Add(AssignmentMethod.StartTimes);
            }
            methods.Add(AssignmentMethod.CopyJumping);

            // Seeding is offered only for a cross-country start when the EnableSeeding application
            // setting is on.
            bool showSeeding = Competition.Model.CrossCountryStart && SelreLin.App.Properties.Settings.Default.EnableSeeding;
            BibNumberDialogVm vm = new(enableReuse: false, showSeeding, methods.ToArray());
            if (new InputDialogService().ShowDialog(R.AssignCrossCountryNumbers.Get(), vm) != true)
                return;

            // If any competitor already has a combined bib, the user must confirm the overwrite;
            // answering No cancels.
            if (Competition.Model.Competitors.Any(x => x.CombinedBib != null) && MessageBox.Show(R.CrossCountryBibsWarning.Get(), R.Warning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            BibNumberAssigner assigner = new(State.Compute);
            // The start bib defaults to 1 when the dialog leaves it empty.
            assigner.AssignCc((vm.Bib ?? 1), vm.Method);
            State.Compute.UpdateCcGates();
        }

        private void AssignLapsBibs() {
            // Classes are listed in the dialog ordered by actual start time.
            List<ClassVm> classes = Competition.Model.Classes.OrderBy(x => x.ActualStartTime).FindVm<ClassVm>(null);
            BibNumberDialogVm vm = new(enableReuse: false, seeding: false, classes, new[] { AssignmentMethod.PrologueResults, AssignmentMethod.CopyPrologue });
            if (new InputDialogService().ShowDialog(R.AssignCrossCountryNumbers.Get(), vm) != true)
                return;

            if (Competition.Model.Competitors.Any(x => x.LapsBib != null) && MessageBox.Show(R.CrossCountryBibsWarning.Get(), R.Warning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            // Only the classes selected in the dialog receive lap bibs.
            List<Class> models = vm.GetSelectedClasses().Select(x => x.Model).ToList();
            BibNumberAssigner assigner = new(State.Compute);
            assigner.AssignLapsBibCc(models, vm.Bib ?? 1, vm.Method);
            CurrentCompetitorView.Refresh();
        }

        [RelayCommand]
        private void SetStartTimes() {
            if (ShowLapView) {
                SetLapStartTimes();
            } else {
                SetCcStartTimes();
            }
            // Gates are updated after either path, including when the helper returned early after
            // a declined prompt.
            UpdateGates();
        }

        [RelayCommand]
        private void UpdateGates() {
            if (ShowLapView) {
                State.Compute.UpdateLapGates(State.CurrentLapIndex);
            } else {
                State.Compute.UpdateCcGates();
            }
        }

        private void SetCcStartTimes() {
            // Asks before overwriting existing combined start times.
            if (Competition.Model.Competitors.Any(x => x.CombinedStartTime != null) && MessageBox.Show(R.CrossCountryStarttimesWarning.Get(), R.Warning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) {
                return;
            }
            if (Competition.Model.EnableLaps) {
                // The missing prologue interval warning is informational only; execution
                // continues.
                if (Competition.PrologueInterval == null)
                    MessageBox.Show(R.LapsPrologueIntervalMissingWarning.Get(), R.Warning.Get(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // When teams are enabled, only competitors whose jumping team has a team class are
            // checked. The warning fires if any of them lacks a class start time or, with point
            // factors enabled, has a null or zero factor. Cancel aborts.
            if (Competition.Model.CombinedCompetitors.Where(x => !Competition.Model.EnableTeams || x.JumpingTeam?.TeamClass != null).Any(x => x.ClassStartTime == null || Competition.Model.EnablePointFactor && (x.ClassPointFactor == null || x.ClassPointFactor == 0)) && MessageBox.Show(R.CrossCountryOverwriteStarttimesWarning.Get(), R.Warning.Get(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) {
                return;
            }
            // Start times, recompute, gates, save and refresh run in order. An exception is logged
            // and swallowed, so every step after the failing one is skipped.
            try {
                StartTimeSetter setter = new(State.Compute);
                setter.SetStartTimes();
                State.Compute.Recompute(ComputeMode.CrossCountry);
                State.Compute.UpdateCcGates();
                State.EntityLayer.SaveChanges();
                CurrentCompetitorView.Refresh();
            } catch (Exception ex) {
                Log.Error(ex, "Set cross-country start times");
            }
        }

        private void SetLapStartTimes() {
            int lapIndex = State.CurrentLapIndex;
            // The confirmation prompts apply only when lap timing has its own start/finish.
            // Otherwise only heat groups are set and saved.
            if (Competition.EnableLapTimingStartFinish) {
                // Step 1: Check qualified
                List<LapInfo> lapsInfo = Competition.Model.Classes.SelectMany(x => x.LapsInfo.Where(l => l.OrderIndex == lapIndex)).ToList();
                // Only laps at this index belonging to competitors that Compute marks as
                // qualified, and that already have a start time, trigger the overwrite prompt.
                if (lapsInfo.SelectMany(x => x.Class.Competitors.SelectMany(c => c.Laps.Where(l => l.OrderIndex == lapIndex))).Where(x => State.Compute[x].Qualified).Any(x => x.StartTime != null) && MessageBox.Show(R.CrossCountryStarttimesWarning.Get(), R.Warning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) {
                    return;
                }
                // Warns when any class's lap info for this index is missing a start time or a
                // start interval.
                if (lapsInfo.Any(x => x.StartTime == null || x.StartInterval == null) && MessageBox.Show(R.LapsPartialStarttimesWarning.Get(), R.Warning.Get(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) {
                    return;
                }
            }
            // Heat groups are assigned before lap start times in both modes.
            State.Compute.SetHeatGroups(lapIndex);
            if (Competition.EnableLapTimingStartFinish) {
                StartTimeSetter setter = new(State.Compute);
                setter.SetLapStartTimes(Competition.Model.Classes, lapIndex);
                State.Compute.Recompute(ComputeMode.CrossCountry);
                State.Compute.UpdateLapGates(lapIndex);
            }
            State.EntityLayer.SaveChanges();
            CurrentCompetitorView.Refresh();
        }

        [RelayCommand]
        private void SetTagsToBibs() {
            // Asks before replacing existing combined tags.
            if (Competition.Model.CombinedCompetitors.Any(x => !string.IsNullOrEmpty(x.CombinedTag)) && MessageBox.Show(R.SetTagsToBibsWarning.Get(), R.Warning.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) {
                return;
            }
            BibNumberAssigner assigner = new(State.Compute);
            assigner.SetTagsToBibs(Competition.Model);
            State.EntityLayer.SaveChanges();
        }

        [RelayCommand]
        private void CleanupLaps() {
            if (MessageBox.Show(R.CleanupLapsWarning.Get(), R.Warning.Get(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;
            // CleanupLaps returns the number of deleted laps, which is logged.
            int deleted = State.EntityLayer.CleanupLaps(State.Competition);
            Log.Information("Deleted {Count} laps", deleted);
            CurrentCompetitorView.Refresh();
        }

        #endregion

        /// <summary>
        /// Only marks the competitors as dirty; the refresh is deferred to Focused.
        /// </summary>
        private void State_CompetitionTypeChanged(object sender, EventArgs e) {
            CompetitorsDirty = true;
        }

        private void State_CombinedFormatChanged(object sender, EventArgs e) {
            CompetitorsDirty = true;
        }

        /// <summary>
        /// Rebuilds the lap filter and active view for the new lap, then re-evaluates the sync
        /// flag.
        /// </summary>
        private void State_CurrentLapChanged(object sender, EventArgs e) {
            UpdateLapFilter();
            SetPropertyChanged(nameof(LapIndexSynced));
        }

        /// <summary>
        /// Entries are built on the calling thread but added to the collection on the dispatcher.
        /// </summary>
        private void ServerHandler_ReceivedAnyTiming(object sender, TimingEventArgs[] events) {
            // Limit the number of log events
            IEnumerable<TimingEventArgs> latestEvents = events.Skip(Math.Max(0, events.Length - MaxLogEvents));
            List<TimingEventVm> entries = new();
            foreach (TimingEventArgs e in latestEvents) {
                // Events that have a warning and ask for warnings to be suppressed are left out of
                // the log.
                if (e.HasWarning && e.SuppressWarnings) {
                    continue;
                }

                entries.Add(new TimingEventVm(e, Competition.EnableTeams));
            }
            Application.Current.Dispatcher.BeginInvoke(() => {
                _timingEventSource.AddRange(entries);
                // Trims the oldest entries from the front. For example, 80 existing plus 50 new
                // gives 130, so 30 are removed from index 0.
                if (_timingEventSource.Count > MaxLogEvents) {
                    int removeCount = _timingEventSource.Count - MaxLogEvents;
                    for (int i = 0; i < removeCount; i++) {
                        _timingEventSource.RemoveAt(0);
                    }
                }
            });
        }

        /// <summary>
        /// Requires enough laps to cover the current index. For example, lap index 2 requires at
        /// least 3 laps.
        /// </summary>
        private bool FilterSplitCompetitors(CompetitorVm competitor) {
            // Do not show competitors that do not have combined timing enabled
            if (!competitor.Model.IsCombinedCompetitor)
                return false;

            // Do not show competitors that have not started the next lap
            if (competitor.Model.Laps.Count < State.CurrentLapIndex + 1)
                return false;

            return true;
        }

        private bool FilterLapCompetitors(CompetitorVm competitor) {
            // Do not show competitors that do not have combined timing enabled
            if (!competitor.Model.IsCombinedCompetitor)
                return false;

            // Do not show competitors that have not started the next lap
            if (competitor.Model.Laps.Count < State.CurrentLapIndex + 1)
                return false;

            // A competitor with no lap at the current index has no heat group and is hidden
            // whenever a heat is selected.
            if (HeatFilter?.Value is int heatArg) {
                Lap? currentLap = competitor.Model.Laps.FirstOrDefault(x => x.OrderIndex == State.CurrentLapIndex);
                if (currentLap?.HeatGroup != heatArg)
                    return false;
            }

            // Do not try to filter by the validity of the last lap if this is the first lap
            if (State.CurrentLapIndex == 0)
                return true;

            // Hide the competitors who did not complete the previous lap 
            Lap? lastLap = competitor.Model.Laps.FirstOrDefault(x => x.OrderIndex == State.CurrentLapIndex - 1);
            // The competitor is shown only when the computed result for the previous lap reports
            // IsValid as true.
            if (State.Compute.GetNull(lastLap)?.IsValid != true)
                return false;

            return true;
        }

        /// <summary>
        /// Runs a full recompute. It resets a filter that no longer appears in the regenerated item
        /// lists, for example after the max lap order shrank, and re-notifies flags that depend on
        /// competition settings changed elsewhere.
        /// </summary>
        public void Focused() {
            State.Compute.Recompute(ComputeMode.All);
            CurrentCompetitorView.SearchQuery = "";
            if (!LapFilterItems.Contains(LapFilter)) {
                UpdateLapFilter();
            }
            if (!LapFilterItems.Contains(TimingLapFilter)) {
                TimingLapFilter = LapFilterItems.FirstOrDefault();
            }
            if (!HeatFilterItems.Contains(HeatFilter)) {
                HeatFilter = HeatFilterItems.FirstOrDefault();
            }

            // Refresh final timing device properties
            foreach (TimingDeviceVmBase device in MainContext.Servers.TimingDevices) {
                MainContext.Servers.SetTimingDeviceProperties(device);
            }

            if (CompetitorsDirty) {
                CurrentCompetitorView.Refresh();
                CompetitorsDirty = false;
            }

            SetPropertyChanged(nameof(LapIndexSynced));
            SetPropertyChanged(nameof(CanUpdateStartTimes));
            SetPropertyChanged(nameof(CanUpdateLanes));
        }

        private void UpdateLapFilter() {
            // Selects the item whose value equals the current lap index, falling back to the first
            // item. An index of -1 matches nothing and gives the default view. The backing field
            // is written directly, so State.SetCurrentLapIndex is not called again.
            _lapFilter = LapFilterItems.FirstOrDefault(x => x.Value is int lap && lap == State.CurrentLapIndex) ?? LapFilterItems.First();
            SetPropertyChanged(nameof(LapFilter));

            ShowDefaultView = _lapFilter?.Value == null;
            ShowLapView = !ShowDefaultView && Competition.Model.EnableLaps;
            ShowSplitView = !ShowDefaultView && !ShowLapView;

            // The view is chosen from the flags just computed, then refreshed so its filter uses
            // the new lap index.
            if (ShowLapView) {
                CurrentCompetitorView = LapCompetitors;
            } else if (ShowSplitView) {
                CurrentCompetitorView = SplitCompetitors;
            } else {
                CurrentCompetitorView = DefaultCompetitors;
            }

            CurrentCompetitorView.Refresh();
        }

        /// <summary>
        /// Detaches the same handlers and views that are used while the page is live, then calls
        /// the base Dispose.
        /// </summary>
        public override void Dispose() {
            State.CompetitionTypeChanged -= State_CompetitionTypeChanged;
            State.CombinedFormatChanged -= State_CombinedFormatChanged;
            State.CurrentLapChanged -= State_CurrentLapChanged;
            State.ServerHandler.ReceivedAnyTiming -= ServerHandler_ReceivedAnyTiming;

            DefaultCompetitors.Detach();
            SplitCompetitors.Detach();
            LapCompetitors.Detach();
            TimingEvents.Detach();
            base.Dispose();
        }
    }
}
