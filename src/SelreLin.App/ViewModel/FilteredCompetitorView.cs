/*
 * Provides a filterable, searchable view of the competitors of the current competition and builds
 * the list of filter choices shown with it. The constructor sets the first choice, hooks the
 * competition-type event and installs Filter as the view's predicate. Changing SelectedFilter or
 * the competition type refreshes the view, and Filter runs for each competitor. Every competitor
 * must pass, in order, the competition check, the class/team requirement, the custom predicate,
 * the selected filter and then the search text. Detach must be called to unhook the
 * competition-type event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using s = SelreLin.App.Properties.Settings;

namespace SelreLin.App.ViewModel;

public class FilteredCompetitorView : SearchableViewWrapper<CompetitorVm>
{
    private readonly Business.CompetitionState _state;
    private readonly Predicate<CompetitorVm> _customFilter;
    private readonly bool _includeCurrentFilter;

    private readonly bool _combined;

    private readonly bool _laps;

    private readonly bool _classTeamRequired;

    private object _selectedFilter;

    /// <summary>
    /// Laps mode forces combined mode, so every combined rule below also applies when laps is set.
    /// </summary>
    public FilteredCompetitorView(Business.CompetitionState state,
        Func<CompetitorVm, IComparable> sortBy = null,
        string liveSortingProperty = null,
        Predicate<CompetitorVm> customFilter = null,
        bool includeCurrentFilter = false,
        bool combined = false, bool laps = false, bool classTeamRequired = false)
        : base(EntityRepository.Instance.Competitors, sortBy)
    {
        _state = state;
        _customFilter = customFilter;
        _includeCurrentFilter = includeCurrentFilter;
        _combined = combined || laps;
        _laps = laps;
        _classTeamRequired = classTeamRequired;

        // Set before View.Filter is assigned, so the Refresh done by the setter runs before the
        // predicate is installed.
        SelectedFilter = FilterItems.FirstOrDefault();

        _state.CompetitionTypeChanged += State_CompetitionTypeChanged;
        View.Filter = Filter;

        if (liveSortingProperty != null)
        {
            View.LiveSortingProperties.Add(liveSortingProperty);
            View.IsLiveSorting = true;
        }
    }

    /// <summary>
    /// Yields All, then Current if requested, then either teams with members sorted by name or the
    /// used classes' hills sorted by K-point, then master classes in combined mode, then the
    /// classes themselves.
    /// </summary>
    public IEnumerable<object> FilterItems
    {
        get
        {
            yield return FilterType.All;
            if (_includeCurrentFilter)
                yield return FilterType.Current;

            // A class counts as used when it has competitors of the active kind, combined or
            // normal; FindVm returns a list, so the later queries reuse it without re-running this
            // one.
            var usedClasses = _state.Competition.ClassesOrdered
                .Where(x => _combined ? x.CombinedCompetitors.Any() : x.Competitors.Any())
                .Distinct()
                .FindVm<ClassVm>();

            if (_state.Competition.EnableTeams)
            {
                var teams = _state.Competition.TeamsOrdered
                    .Where(x => x.Competitors.Count > 0)
                    .OrderBy(x => x.Name);

                foreach (var x in teams)
                    yield return new FilterObject(x, x.Name);
            }
            else
            {
                var hills = usedClasses
                    .Select(x => x.Hill)
                    .DistinctNotNull()
                    .OrderBy(x => x.KPoint);

                foreach (var x in hills)
                    yield return new FilterObject(x, x.KPointString);
            }

            if (_combined)
            {
                var mclasses = usedClasses.Select(x => x.MasterClass).DistinctNotNull();

                foreach (var x in mclasses)
                    yield return new FilterObject(x, x.DisplayName);
            }

            // In combined mode a class that belongs to a master class is left out, because its
            // master class entry already covers it.
            foreach (var x in usedClasses.Where(x => x.MasterClass == null || !_combined))
                yield return new FilterObject(x, x.DisplayName);
        }
    }

    public object SelectedFilter
    {
        get => _selectedFilter;
        set
        {
            // Setting the same value again does nothing, so no notifications and no refresh.
            if (Equals(_selectedFilter, value))
                return;

            _selectedFilter = value;
            OnPropertyChanged(nameof(FilterCurrent));
            OnPropertyChanged(nameof(SelectedFilter));
            Refresh();
        }
    }

    public bool FilterCurrent => SelectedFilter is FilterType.Current;

    private bool Filter(object obj)
    {
        var item = (CompetitorVm)obj;
        if (item.Model.Competition != _state.Competition)
            return false;

        // In combined mode the class check uses the combined class, not the jumping class.
        var cls = _combined ? item.Model.CcClass : item.Model.Class;
        // Rejects competitors with no class, and, when teams are enabled, those without a jumping
        // team.
        if (_classTeamRequired && (cls == null || item.Model.JumpingTeam == null && _state.Competition.EnableTeams))
            return false;

        if (_customFilter != null && !_customFilter(item))
            return false;

        switch (SelectedFilter)
        {
            case FilterType t:
                switch (t)
                {
                    // Current compares the jumping class even in combined mode; All passes
                    // everything.
                    case FilterType.Current when item.Model.Class != _state.CurrentClass:
                        return false;
                }

                break;
            // These cases share one body: a competitor is rejected when the filter value's type
            // matches and its guard holds; values of other types let every competitor pass.
            case FilterObject { Value: var tObj }:
                switch (tObj)
                {
                    // The hill comes from the jumping class, so a competitor without a class never
                    // matches a hill filter.
                    case HillVm hill when item.Model.Class?.Hill != hill.Model:
                    case ClassVm @class when cls != @class.Model:
                    case MasterClassVm mClass when cls?.MasterClass != mClass.Model:
                    case JumpingTeam team when item.Model.JumpingTeam != team:
                        return false;
                }

                break;
        }

        // Matching is by substring on lowercased text: the query "12" matches bib 112 or 120 as
        // well as 12.
        if (SearchQuery.IsNullOrWhiteSpace())
            return true;

        var lower = SearchQuery.ToLower();
        if (item.Fullname.ToLower().Contains(lower))
            return true;

        int? bib;
        // In laps mode the current lap's bib is tried first; because laps implies combined, the
        // combined bib and tags are tried after it.
        if (_laps)
        {
            if (item.CurrentLap?.Bib?.ToString().Contains(lower) ?? false)
                return true;
        }
        else if (_combined)
        {
            bib = item.CombinedBib;
            if (bib?.ToString().Contains(lower) ?? false)
                return true;
        }

        // Combined search also matches the combined tag, and the secondary tag only when the
        // competition enables secondary tags.
        if (_combined)
        {
            bib = item.CombinedBib;
            return (bib?.ToString().Contains(lower) ?? false)
                   || (item.ActualCombinedTag?.ToLower().Contains(lower) ?? false)
                   || item.Model.Competition.EnableSecondaryTags && (item.CombinedTagSecondary?.ToLower().Contains(lower) ??
                       false);
        }

        // Outside combined mode only the name and the plain bib are searched; a competitor with no
        // bib matches by name alone.
        bib = item.Bib;
        return bib != null && bib.ToString().Contains(lower);
    }

    public override void Detach()
    {
        _state.CompetitionTypeChanged -= State_CompetitionTypeChanged;
        base.Detach();
    }

    private void State_CompetitionTypeChanged(object sender, EventArgs e)
    {
        Refresh();
    }
}
