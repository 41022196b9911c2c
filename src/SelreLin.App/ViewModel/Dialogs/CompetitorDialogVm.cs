/*
 * Collects one competitor entry for a competition: a data competitor, a class or a team with a
 * team class, a bib, combined settings, late entry and a license flag. The constructor picks which
 * inputs to register from the competition's team, type and late-entry settings. Each picked value
 * lands in a property that raises change notifications. The late-entry choice is copied into a
 * static field in Closing and read back by the next constructor, so consecutive dialogs start from
 * the last answer.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;

using SelreLin.App.ViewModel.Entities;

namespace SelreLin.App.ViewModel.Dialogs {
public class CompetitorDialogVm : InputDialogVm
{
    #region Member Variables

    /// <summary>
    /// Shared by every instance in the process. Closing writes it and the constructor reads it, so
    /// the checkbox opens the way the user last left it.
    /// </summary>
    private static bool _defaultLateEntry;

    private DataCompetitorVm _DataCompetitor;
    [Required(ErrorMessage = "Required")]
    public DataCompetitorVm DataCompetitor
    {
        get => _DataCompetitor;
        set
        {
            if (Equals(_DataCompetitor, value)) return;
            _DataCompetitor = value;
            OnPropertyChanged(nameof(DataCompetitor));
        }
    }

    private object _classObject;
    /// <summary>
    /// The setter also raises a change for Class, because Class is computed from this value and has
    /// no notification of its own.
    /// </summary>
    public object ClassObject
    {
        get => _classObject;
        set
        {
            if (Equals(_classObject, value)) return;
            _classObject = value;
            OnPropertyChanged(nameof(Class));
            OnPropertyChanged(nameof(ClassObject));
        }
    }

    /// <summary>
    /// Null whenever the selected item is not a ClassVm, including when nothing is selected.
    /// </summary>
    public ClassVm Class => ClassObject as ClassVm;

    private object _jumpingTeamObject;
    public object JumpingTeamObject
    {
        get => _jumpingTeamObject;
        set
        {
            if (Equals(_jumpingTeamObject, value)) return;
            _jumpingTeamObject = value;
            OnPropertyChanged(nameof(JumpingTeam));
            OnPropertyChanged(nameof(JumpingTeamObject));
        }
    }

    /// <summary>
    /// Computed from JumpingTeamObject the same way as Class, so it is null for any selection that
    /// is not a JumpingTeamVm.
    /// </summary>
    public JumpingTeamVm JumpingTeam => JumpingTeamObject as JumpingTeamVm;

    private int? _bib;
    public int? Bib
    {
        get => _bib;
        set
        {
            if (_bib == value) return;
            _bib = value;
            OnPropertyChanged(nameof(Bib));
        }
    }

    private bool _combined;
    public bool Combined
    {
        get => _combined;
        set
        {
            if (_combined == value) return;
            _combined = value;
            OnPropertyChanged(nameof(Combined));
        }
    }

    private string _combinedTag;
    public string CombinedTag
    {
        get => _combinedTag;
        set
        {
            if (_combinedTag == value) return;
            _combinedTag = value;
            OnPropertyChanged(nameof(CombinedTag));
        }
    }

    private bool _lateEntry;
    public bool LateEntry
    {
        get => _lateEntry;
        set
        {
            if (_lateEntry == value) return;
            _lateEntry = value;
            OnPropertyChanged(nameof(LateEntry));
        }
    }

    private bool _hasLicense;
    public bool HasLicense
    {
        get => _hasLicense;
        set
        {
            if (_hasLicense == value) return;
            _hasLicense = value;
            OnPropertyChanged(nameof(HasLicense));
        }
    }

    #endregion

    #region Constructor

    public CompetitorDialogVm(CompetitionVm competition, Func<DataCompetitorVm> addDataCompetitor, Func<ClassVm> addClass, Func<JumpingTeamVm> addJumpingTeam)
    {
        var dataCompetitors = EntityRepository.Instance.DataCompetitors.OrderBy(x => x.Fullname);

        // Classes sort by name, then by hill K-point. A class without a hill has a null key, which
        // sorts before any value among classes of the same name.
        var classes = competition.Model.Classes.OrderBy(x => x.Name).ThenBy(x => x.Hill?.KPoint)
            .FindVm<ClassVm>().InsertNullModel();

        var teams = competition.Model.JumpingTeams.OrderBy(x => x.Name).FindVm<JumpingTeamVm>().InsertNullModel();

        AddInput(new ItemDialogInput(nameof(DataCompetitor), R.Competitor.Get(), dataCompetitors, nameof(DataCompetitorVm.Fullname), addDataCompetitor));
        // Team competitions ask for a team and a team class but no bib or combined tag. Individual
        // competitions ask for a class and a bib, and also a combined tag when the type is
        // Combined.
        if (competition.EnableTeams)
        {
            AddInput(new ItemDialogInput(nameof(JumpingTeamObject), R.Team.Get(), teams, nameof(JumpingTeamVm.Name), addJumpingTeam));
            AddInput(new ItemDialogInput(nameof(ClassObject), R.TeamClass.Get(), classes, nameof(ClassVm.DisplayName), addClass));
        }
        else
        {
            AddInput(new ItemDialogInput(nameof(ClassObject), R.Class.Get(), classes, nameof(ClassVm.DisplayName), addClass));
            AddInput(new TextDialogInput(nameof(Bib), R.Bib.Get(), null));
            if (competition.Type == Core.Data.CompetitionType.Combined)
            {
                AddInput(new TextDialogInput(nameof(CombinedTag), R.CombinedTag.Get(), null));
            }
        }

        // The Combined checkbox appears only for Combined competitions whose model does not
        // already mark all competitors as combined.
        if (competition.Type == Core.Data.CompetitionType.Combined && !competition.Model.AllCompetitorsCombined)
        {
            AddInput(new BoolDialogInput(nameof(Combined), R.Combined.Get()));
        }

        if (competition.EnableLateEntry)
        {
            AddInput(new BoolDialogInput(nameof(LateEntry), R.LateEntry.Get()));
        }

        AddInput(new BoolDialogInput(nameof(HasLicense), R.HasLicense.Get()));

        // The remembered value applies only when late entry is enabled. If it is disabled, no
        // input is offered and LateEntry is forced false, so a true left by an earlier dialog
        // cannot carry over.
        LateEntry = _defaultLateEntry && competition.EnableLateEntry;
    }

    #endregion

    protected override void Closing()
    {
        _defaultLateEntry = LateEntry;
    }
}
}
