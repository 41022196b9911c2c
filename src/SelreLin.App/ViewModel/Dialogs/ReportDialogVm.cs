/*
 * Drives a dialog for choosing what goes into a competition report, and turns those choices into a
 * CompetitionReportArgs. The constructor takes the default title from the builder and builds the
 * option list first. It builds the class, hill, round and lap lists second, because the class
 * filter reads one of the options. The Loaded command restores selections from the builder's saved
 * state, or falls back to defaults, then runs SelectionChanged to refresh CanCreate and the
 * automatic title. Option change handlers are attached in CreateOptions and detached in Closing,
 * which both Submit and Cancel call before requesting the dialog to close.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.Reporting;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.Reporting;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.Services;
using Serilog;

namespace SelreLin.App.ViewModel.Dialogs;

internal partial class ReportDialogVm : ViewModelBase, IDialogResultVmHelper
{
    /// <summary>
    /// Filled once by CreateOptions; each entry's ValueChanged stays subscribed to
    /// OptionValueChanged until Closing runs.
    /// </summary>
    public List<OptionVm> Options { get; } = new();
    /// <summary>
    /// Set by the Title setter on any real change; AutoUpdateTitle resets it after its own writes,
    /// so only edits from outside it stop later automatic titles.
    /// </summary>
    private bool _titleChanged;
    private readonly CompetitionReportBuilder _builder;
    private string _title;
    /// <summary>
    /// Stays null until a successful Submit; ReportArgs throws InvalidOperationException before
    /// that.
    /// </summary>
    private CompetitionReportArgs _reportArgs;
    private IEnumerable<ClassVm> _classes = Array.Empty<ClassVm>();
    private IEnumerable<HillVm> _hills = Array.Empty<HillVm>();
    private IEnumerable<RoundVm> _rounds = Array.Empty<RoundVm>();
    private IEnumerable<DialogLapVm> _laps = Array.Empty<DialogLapVm>();
    private DialogLapVm _selectedLap;
    private bool _showHills;

    /// <summary>
    /// CreateOptions must run before UpdateListItems, because the class filter reads the UnusedBibs
    /// option from Options.
    /// </summary>
    public ReportDialogVm(Competition competition, CompetitionReportBuilder builder)
    {
        this._builder = builder;
        this.Competition = competition;
        this._title = builder.GetDefaultTitle(competition);
        this.CreateOptions();
        this.UpdateListItems();
    }

    public IEnumerable<ClassVm> Classes
    {
        get => this._classes;
        private set
        {
            // UpdateListItems assigns freshly built arrays, and Equals on arrays compares
            // references, so this check only skips reassignment of the very same instance.
            if (Equals(this._classes, value))
                return;

            this._classes = value;
            // Derived selection properties and commands are re-announced so bindings re-read them
            // after the list is replaced.
            this.OnPropertyChanged(nameof(this.SelectedClasses));
            this.OnPropertyChanged(nameof(this.SelectedClass));
            this.OnPropertyChanged(nameof(this.CanCreate));
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.LoadedCommand));
            this.OnPropertyChanged(nameof(this.SelectAllClassesCommand));
            this.OnPropertyChanged(nameof(this.SelectNoneClassesCommand));
            this.OnPropertyChanged(nameof(this.CancelCommand));
            this.OnPropertyChanged(nameof(this.Classes));
        }
    }

    /// <summary>
    /// Holds the lazy query built in UpdateListItems, so each enumeration re-runs the
    /// distinct-and-sort over the current Classes.
    /// </summary>
    public IEnumerable<HillVm> Hills
    {
        get => this._hills;
        private set
        {
            if (Equals(this._hills, value))
                return;

            this._hills = value;
            this.OnPropertyChanged(nameof(this.SelectedClasses));
            this.OnPropertyChanged(nameof(this.SelectedClass));
            this.OnPropertyChanged(nameof(this.CanCreate));
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.SelectAllClassesCommand));
            this.OnPropertyChanged(nameof(this.SelectNoneClassesCommand));
            this.OnPropertyChanged(nameof(this.Hills));
        }
    }

    public IEnumerable<RoundVm> Rounds
    {
        get => this._rounds;
        private set
        {
            if (Equals(this._rounds, value))
                return;

            this._rounds = value;
            this.OnPropertyChanged(nameof(this.SelectedRounds));
            this.OnPropertyChanged(nameof(this.SelectedRound));
            this.OnPropertyChanged(nameof(this.CanCreate));
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.LoadedCommand));
            this.OnPropertyChanged(nameof(this.SelectionChangedCommand));
            this.OnPropertyChanged(nameof(this.SelectAllRoundsCommand));
            this.OnPropertyChanged(nameof(this.SelectNoneRoundsCommand));
            this.OnPropertyChanged(nameof(this.Rounds));
        }
    }

    public IEnumerable<DialogLapVm> Laps
    {
        get => this._laps;
        private set
        {
            if (Equals(this._laps, value))
                return;

            this._laps = value;
            this.OnPropertyChanged(nameof(this.LoadedCommand));
            this.OnPropertyChanged(nameof(this.Laps));
        }
    }

    /// <summary>
    /// In hill mode a class counts as selected when its hill is selected, and its own IsSelected is
    /// ignored; with hills A and B and only A selected, every class on A is returned.
    /// </summary>
    public IEnumerable<ClassVm> SelectedClasses => this.ShowHills
      ? this.Classes.Where(x => this.Hills.Where(h => h.IsSelected).Contains(x.Hill))
      : this.Classes.Where(x => x.IsSelected);

    /// <summary>
    /// In hill mode this can be null even when SelectedClasses is not empty, because it still
    /// requires the class's own IsSelected flag.
    /// </summary>
    public ClassVm SelectedClass => this.SelectedClasses.FirstOrDefault(x => x.IsSelected);

    public IEnumerable<RoundVm> SelectedRounds => this.Rounds.Where(x => x.IsSelected);

    public RoundVm SelectedRound => this.SelectedRounds.FirstOrDefault(x => x.IsSelected);

    public DialogLapVm SelectedLap
    {
        get => this._selectedLap;
        set
        {
            if (Equals(this._selectedLap, value))
                return;

            this._selectedLap = value;
            this.OnPropertyChanged(nameof(this.CanCreate));
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.LoadedCommand));
            this.OnPropertyChanged(nameof(this.SelectionChangedCommand));
            this.OnPropertyChanged(nameof(this.SelectedLap));
        }
    }

    public Competition Competition { get; }

    public bool HasOptions => this.Options.Any();

    public ListSelectionMode RoundSelection => this._builder.RoundSelection;

    public ListSelectionMode ClassSelection => this._builder.ClassSelection;

    /// <summary>
    /// Only the Single lap mode enables lap picking; any other lap mode leaves the lap list unused.
    /// </summary>
    public bool EnableLapSelection => this._builder.LapSelection == ListSelectionMode.Single;

    public bool EnableRoundSelection => this.RoundSelection != ListSelectionMode.None;

    public bool SingleRoundSelection => this.RoundSelection == ListSelectionMode.Single;

    public bool MultiRoundSelection => this.RoundSelection == ListSelectionMode.Multi;

    public bool EnableClassSelection => this.ClassSelection != ListSelectionMode.None;

    public bool SingleClassSelection => this.ClassSelection == ListSelectionMode.Single;

    public bool MultiClassSelection => this.ClassSelection == ListSelectionMode.Multi;

    public bool ShowHills
    {
        get => this._showHills;
        set
        {
            if (this._showHills == value)
                return;

            this._showHills = value;
            this.OnPropertyChanged(nameof(this.SelectedClasses));
            this.OnPropertyChanged(nameof(this.SelectedClass));
            this.OnPropertyChanged(nameof(this.CanCreate));
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.SelectAllClassesCommand));
            this.OnPropertyChanged(nameof(this.SelectNoneClassesCommand));
            this.OnPropertyChanged(nameof(this.ShowHills));
        }
    }

    /// <summary>
    /// Each enabled selection mode demands at least one pick, and a None mode demands nothing; for
    /// example, classes in Multi mode plus rounds in Single mode with no round picked yields false.
    /// </summary>
    public bool CanCreate
    {
        get
        {
            if (this.SingleClassSelection && this.SelectedClass == null) return false;
            if (this.MultiClassSelection && !this.SelectedClasses.Any()) return false;
            if (this.SingleRoundSelection && this.SelectedRound == null) return false;
            if (this.MultiRoundSelection && !this.SelectedRounds.Any()) return false;
            if (this.EnableLapSelection && this.SelectedLap == null) return false;
            return true;
        }
    }

    public bool ShowTitle => this._builder.TitleOption;

    public string Title
    {
        get => this._title;
        set
        {
            // Ordinal comparison, so a change only in letter case still counts as a user edit and
            // stops automatic titles.
            if (string.Equals(this._title, value, StringComparison.Ordinal))
                return;

            this._title = value;
            this.OnPropertyChanged(nameof(this.SubmitCommand));
            this.OnPropertyChanged(nameof(this.Title));
            this._titleChanged = true;
        }
    }

    public CompetitionReportArgs ReportArgs => this._reportArgs ?? throw new InvalidOperationException();

    [RelayCommand]
    private void Loaded()
    {
        // Class picks are not restored from saved state: Single mode selects the first class,
        // Multi selects all, and None clears every class.
        if (this.SingleClassSelection)
        {
            var c = this.Classes.FirstOrDefault();
            foreach (var x in this.Classes)
                x.IsSelected = x == c;
        }
        else
        {
            foreach (var x in this.Classes)
                x.IsSelected = this.MultiClassSelection;
        }

        // Saved round ids are restored by Id; in Single mode only the first saved id is used.
        if (this._builder.Saved.RoundIds != null)
        {
            if (this.SingleRoundSelection)
            {
                var r = this._builder.Saved.RoundIds.FirstOrDefault();
                foreach (var x in this.Rounds)
                    x.IsSelected = r == x.Id;
            }
            else
            {
                foreach (var x in this.Rounds)
                    x.IsSelected = this._builder.Saved.RoundIds.Contains(x.Id);
            }
        }

        // Also runs when none of the saved ids match a current round. Single mode then picks the
        // last round; Multi picks every non-trial round; None clears all, since
        // MultiRoundSelection is false.
        if (this._builder.Saved.RoundIds == null || !this.SelectedRounds.Any()) // Fallback
        {
            if (this.SingleRoundSelection)
            {
                var r = this.Rounds.LastOrDefault();
                if (r != null)
                    r.IsSelected = true;
            }
            else
                foreach (var x in this.Rounds)
                    x.IsSelected = !x.Trial && this.MultiRoundSelection;
        }

        if (this.EnableLapSelection)
        {
            var l = this._builder.Saved.LapIndex;
            // The saved lap index is matched against OrderIndex, falling back to the first lap;
            // the result is null only when Laps is empty.
            this.SelectedLap = this.Laps.FirstOrDefault(x => x.OrderIndex == l) ?? this.Laps.FirstOrDefault();
        }

        // Called last so CanCreate and the automatic title reflect the restored selections.
        this.SelectionChanged();
    }

    [RelayCommand]
    private void SelectionChanged()
    {
        this.UpdateButtons();
        // The title is only rewritten when the builder offers a title and either rounds or laps
        // can be chosen, since only those feed the suffix.
        if (this._builder.TitleOption && (this.RoundSelection != ListSelectionMode.None || this.EnableLapSelection))
            this.AutoUpdateTitle();
    }

    private void AutoUpdateTitle()
    {
        // Once the user has typed a title, automatic updates stop for the rest of the dialog's
        // life.
        if (!this._titleChanged)
        {
            var basic = this._builder.GetDefaultTitle(this.Competition);
            if (this.EnableLapSelection)
            {
                if (this.SelectedLap != null)
                    this.Title = basic + " " + this.SelectedLap.OrderNumber;
                else
                    this.Title = basic;
            }
            else
            {
                // The last selected round's name is appended unless the competition's final round
                // is among the selection (cross-country-finish competitions always get the
                // suffix); with rounds 1, 2, 3, selecting 1 and 2 gives "basic 2", while selecting
                // 3 gives just "basic".
                if (this.SelectedRounds.Any() && (this.Competition.CrossCountryFinish || this.Rounds.LastOrDefault()?.IsSelected != true))
                    this.Title = basic + " " + this.SelectedRounds.Last().Name;
                else
                    this.Title = basic;
            }

            // Undoes the flag that the Title setter just raised, so this method's own writes don't
            // block the next automatic update.
            this._titleChanged = false;
        }
    }

    private void UpdateListItems()
    {
        // With the UnusedBibs option on, classes without competitors in either list are shown too;
        // if the option is absent, the value is false.
        var showAllClasses = this.Options.FirstOrDefault(x => x.Option == ReportOption.UnusedBibs)?.Value ?? false;
        // Classes are ordered by their first counting class round; classes without one get a null
        // key, which the default comparer sorts first.
        this.Classes = this.Competition.Classes
         .Where(x => (x.Competitors.Any() || x.Competitors2.Any()) || showAllClasses)
         .OrderBy(x => x.FirstCountingClassRound?.Order)
         .FindVm<ClassVm>()
         .ToArray();
        // Distinct non-null hills of the listed classes, ordered by K point, then by name.
        this.Hills = this.Classes.Select(x => x.Hill).DistinctNotNull().OrderBy(x => x.KPoint).ThenBy(x => x.Name);
        this.Rounds = this.Competition.RoundsOrdered.FindVm<RoundVm>().ToArray();
        var l = new List<DialogLapVm>();
        // Laps run from 0 to the maximum lap order inclusive; a maximum of 2 gives laps 0, 1 and
        // 2, and a negative maximum gives none.
        for (var i = 0; i <= this.Competition.GetMaxLapOrder(); i++)
            l.Add(new DialogLapVm(i));
        this.Laps = l.ToArray();
    }

    private void UpdateButtons()
    {
        // Needed because item-level IsSelected flips don't pass through the list setters, so
        // CanCreate would otherwise not be re-read.
        this.SetPropertyChanged(nameof(this.CanCreate));
    }

    [RelayCommand]
    private void SelectAllClasses()
    {
        this.SetItemsSelected(true);
    }

    [RelayCommand]
    private void SelectNoneClasses()
    {
        this.SetItemsSelected(false);
    }

    [RelayCommand]
    private void SelectAllRounds()
    {
        this.SetRoundsSelected(true);
    }

    [RelayCommand]
    private void SelectNoneRounds()
    {
        this.SetRoundsSelected(false);
    }

    private void SetItemsSelected(bool selected)
    {
        // Only acts in Multi class mode; in hill mode it toggles hills, which in turn decide
        // SelectedClasses.
        if (!this.MultiClassSelection)
            return;

        if (this.ShowHills)
        {
            foreach (var x in this.Hills)
                x.IsSelected = selected;
        }
        else
        {
            foreach (var x in this.Classes)
                x.IsSelected = selected;
        }
    }

    private void SetRoundsSelected(bool selected)
    {
        // Only acts in Multi round mode, so Single mode keeps its one-pick rule.
        if (!this.MultiRoundSelection)
            return;

        foreach (var round in this.Rounds)
            round.IsSelected = selected;
    }

    private void CreateOptions()
    {
        // Options are hidden by app settings (wind, seeding) or by the competition: UnusedBibs for
        // team competitions, ShowK unless the competition is Combined without all competitors
        // combined, and ModeCcClasses unless CC classes are in actual use.
        foreach (var option in this._builder.AvailableOptions)
        {
            if (option == ReportOption.Wind && !Properties.Settings.Default.EnableWind)
                continue;
            if (option == ReportOption.Seeding && !Properties.Settings.Default.EnableSeeding)
                continue;
            if (option == ReportOption.UnusedBibs && this.Competition.EnableTeams)
                continue;
            if (option == ReportOption.ShowK && !(this.Competition is { Type: CompetitionType.Combined, AllCompetitorsCombined: false }))
                continue;
            if (option == ReportOption.ModeCcClasses && !this.Competition.ActualUseCcClasses)
                continue;

            // An option the builder offers but that has no label here throws, which makes the
            // constructor fail.
            var name = option switch
            {
                ReportOption.Seeding => R.L35_Seeding_yes_no.Get(),
                ReportOption.Signature => R.L109_Signature.Get(),
                ReportOption.Speed => R.L120_Speed.Get(),
                ReportOption.Wind => R.L176_Wind.Get(),
                ReportOption.UnusedBibs => R.L145_Only_competitors_in_report.Get(),
                ReportOption.License => R.L87_License.Get(),
                ReportOption.LicenseAge => R.L88_License_age.Get(),
                ReportOption.StartTime => R.L150_Start_time.Get(),
                ReportOption.ShowNames => R.L118_Print_names.Get(),
                ReportOption.IncludeDns => R.L34_Include_DNS.Get(),
                ReportOption.IncludeCombinedDns => R.L34_Include_DNS.Get(),
                ReportOption.EquipmentStatus => R.L108_Show_equipment_check.Get(),
                ReportOption.UnrankedOrder => R.L144_Print_unranked_in_order.Get(),
                ReportOption.ShowK => R.L110_Show_K_point.Get(),
                ReportOption.ShowNation => R.L119_Show_nation.Get(),
                ReportOption.ShowFis => R.L41_Show_FIS_code.Get(),
                ReportOption.ShowTags => R.L210_Show_zip_tags.Get(),
                ReportOption.Vertical => R.L233_Show_Vertical.Get(),
                ReportOption.Statistics => R.L256_Show_statistics.Get(),
                ReportOption.Weather => R.L262_Weather.Get(),
                ReportOption.Big => R.L260_Realy_Big.Get(),
                ReportOption.ModeCcClasses => R.L289_Modse_CC_classes.Get(),
                _ => throw new ArgumentOutOfRangeException()
            };

            // The initial value comes from the global options first, then the builder's saved
            // value, then false.
            var value = GlobalReportOptions.TryGet(option) ?? this._builder.Saved.GetOption(option) ?? false;
            var val = new OptionVm(option, name, value);
            val.ValueChanged += this.OptionValueChanged;
            this.Options.Add(val);
            // Runs after each addition, so a dependency applies as soon as both of its options are
            // present.
            this.UpdateOptions();
        }
    }

    private void UpdateOptions()
    {
        // LicenseAge is enabled only while License is on, and ShowNation is disabled while Big is
        // on; Submit sends disabled options as false.
        var license = this.Options.FirstOrDefault(x => x.Option == ReportOption.License);
        var licenseAge = this.Options.FirstOrDefault(x => x.Option == ReportOption.LicenseAge);
        if (license != null && licenseAge != null)
            licenseAge.Enabled = license.Value;
        var big = this.Options.FirstOrDefault(x => x.Option == ReportOption.Big);
        var nation = this.Options.FirstOrDefault(x => x.Option == ReportOption.ShowNation);
        if (big != null && nation != null)
            nation.Enabled = !big.Value;
        this.SetPropertyChanged(nameof(this.HasOptions));
    }

    private void OptionValueChanged(object sender, OptionChangedEventArgs e)
    {
        // UnusedBibs controls the class filter, so the class, hill, round and lap lists are
        // rebuilt from the competition.
        if (e.Option == ReportOption.UnusedBibs)
            this.UpdateListItems();

        this.UpdateOptions();
    }

    [RelayCommand]
    private void Submit()
    {
        // Guards the command in case it is invoked while the current picks are incomplete.
        if (!this.CanCreate)
            return;

        var classIds = this.SelectedClasses.Select(x => x.Id).ToArray();
        var roundIds = this.SelectedRounds.Select(x => x.Id).ToArray();
        var l = this.SelectedLap?.OrderIndex;
        // An option counts as true only if it is both checked and enabled.
        var opt = this.Options.ToDictionary(x => x.Option, x => x.Value && x.Enabled);

        #region Dates

        var details = new ReportDetailsInfo
        {
            Title = this.Title,
            DetailsTitle = this.Competition.Name,
            DetailsInfo1 = this.Competition.Place,
            DetailsInfo2 = this.Competition.Club,
            DetailsStartTime = this.Competition.StartTime,
            DetailsLogo1 = this.Competition.Logo1,
            DetailsLogo2 = this.Competition.Logo2,
            DetailsLogoFooter = this.Competition.LogoFooter
        };
        // When end times are used and the last selected round has one, the report spans from the
        // first selected round's start to the last one's end. Otherwise the start comes from the
        // last selected round. Either start falls back to the competition start when the round has
        // none.
        if (this.EnableRoundSelection)
        {
            var a = this.SelectedRounds.FirstOrDefault();
            var b = this.SelectedRounds.LastOrDefault();
            if (a != null && b != null)
            {
                if (this._builder.UseEndTime && b.Model.EndTime.HasValue)
                {
                    details.DetailsEndTime = b.Model.EndTime;
                    details.DetailsStartTime = a.StartTime ?? details.DetailsStartTime;
                }
                else
                {
                    details.DetailsStartTime = b.StartTime ?? details.DetailsStartTime;
                }
            }
        }
        else if (this.EnableClassSelection && this._builder.UseCcStartTime && this.Competition.EnableCombinedStartFinish)
        {
            if (this.Competition.EnableTeams)
            {
                // For teams, the earliest combined start among the selected classes' competitors'
                // team classes is put onto the competition date; with no competition start the
                // value stays null.
                var a = this.SelectedClasses.SelectMany(x => x.Model.Competitors).Min(x => x.JumpingTeam?.TeamClass?.CombinedStartTime);
                details.DetailsStartTime = details.DetailsStartTime?.SetTime(a);
            }
            else
            {
                var a = this.SelectedClasses.Min(x => x.Model.ActualStartTime);
                details.DetailsStartTime = details.DetailsStartTime?.SetTime(a);
            }
        }
        else if (this.EnableClassSelection && this._builder.UseLapStartTime && this.Competition.EnableLapTimingStartFinish && l != null)
        {
            // The earliest start of the selected lap among the selected classes is put onto the
            // competition date.
            var a = this.SelectedClasses.Min(x => x.Model.GetLapInfo(l.Value)?.StartTime);
            details.DetailsStartTime = details.DetailsStartTime?.SetTime(a);
        }

        #endregion

        // A None selection mode passes null rather than an empty sequence, telling the report that
        // the dimension does not apply.
        this._reportArgs = new CompetitionReportArgs(
            details,
            this.Competition,
            this._builder.ClassSelection == ListSelectionMode.None ? null : this.SelectedClasses.Select(x => x.Model),
            this._builder.RoundSelection == ListSelectionMode.None ? null : this.SelectedRounds.Select(x => x.Model),
            l,
            opt);
        // Ids are saved even for None modes, so the next dialog for this builder can restore the
        // round and lap picks.
        this._builder.Saved.Update(classIds, roundIds, l, opt);
        GlobalReportOptions.TryUpdate(opt);
        // Handlers are detached before the close request, so later option changes no longer reach
        // this instance.
        this.Closing();
        this.RequestCloseDialog?.Invoke(this, new(true));
    }

    [RelayCommand]
    private void Cancel()
    {
        this.Closing();
        this.RequestCloseDialog?.Invoke(this, new(false));
    }

    private void Closing()
    {
        foreach (var o in this.Options)
            o.ValueChanged -= this.OptionValueChanged;
    }

    /// <summary>
    /// Raised with true after a successful Submit and with false on Cancel.
    /// </summary>
    public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;
}
