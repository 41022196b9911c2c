/*
 * Gathers a new jumping team's name, bib, official flag and team class. The constructor registers
 * every field once by property name. The team class choices are the competition's classes sorted
 * by name, with a null entry added by InsertNullModel. The selection is stored as an object, and
 * TeamClass exposes it as a typed view model.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;
using R = SelreLin.Localization.Properties.R;
using System.ComponentModel.DataAnnotations;
namespace SelreLin.App.ViewModel.Dialogs;

public class JumpingTeamDialogVm : InputDialogVm
{
    private string _name;
    private int? _bib;
    private bool _official;
    private object _teamClassObject;

    public JumpingTeamDialogVm(CompetitionVm competition, Func<TeamClassVm> addTeamClass)
    {
        // Official starts checked before any input is registered.
        Official = true;

        var teamClassItems = competition.Model.TeamClasses
            .OrderBy(x => x.Name)
            .FindVm<TeamClassVm>()
            .InsertNullModel();

        AddInput(new TextDialogInput(nameof(Name), R.F_NAME.Get()));
        AddInput(new TextDialogInput(nameof(Bib), R.F_BIB.Get()));
        AddInput(new BoolDialogInput(nameof(Official), R.F_OFFICIAL.Get(), 10));
        // The addTeamClass callback is handed to the item input together with the list of choices.
        AddInput(new ItemDialogInput(nameof(TeamClassObject), R.F_TEAM_CLASS.Get(), teamClassItems, nameof(TeamClassVm.Name), addTeamClass));
    }

    /// <summary>
    /// With DataAnnotations defaults, a null, empty or whitespace-only name fails this check.
    /// </summary>
    [Required(ErrorMessage = "Required")]
    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value)) return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public int? Bib
    {
        get => _bib;
        set
        {
            if (_bib == value) return;
            _bib = value;
            OnPropertyChanged();
        }
    }

    public bool Official
    {
        get => _official;
        set
        {
            if (_official == value) return;
            _official = value;
            OnPropertyChanged();
        }
    }

    public object TeamClassObject
    {
        get => _teamClassObject;
        set
        {
            if (Equals(_teamClassObject, value)) return;
            _teamClassObject = value;
            // TeamClass is derived from this value, so its notification is raised alongside.
            OnPropertyChanged(nameof(TeamClass));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Yields null for the inserted null entry or for any selection that is not a TeamClassVm.
    /// </summary>
    public TeamClassVm TeamClass => TeamClassObject as TeamClassVm;
}
