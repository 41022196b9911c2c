/*
 * Builds an input dialog for one competitor. Each text, date, choice or editable-list input names
 * the property it fills. Club, district and team choices come from the shared EntityRepository,
 * and nations come from FisNations. A seed input is added only when seeding is enabled in
 * settings. On closing, the chosen gender is kept in a static field, and the next dialog of this
 * type starts with it.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class DataCompetitorDialogVm : InputDialogVm
{
    /// <summary>
    /// Shared by all instances, it holds the gender from the last closed dialog. Before any dialog
    /// has closed, it holds the enum's default value.
    /// </summary>
    private static Gender _defaultGender;
    
    public DataCompetitorDialogVm()
    {
        var entityRepository = EntityRepository.Instance;
        var clubs = entityRepository.Clubs;
        var districts = entityRepository.Districts;
        var teams = entityRepository.Teams;
        var nations = FisNations.Nations;
        
        // Each input is keyed with nameof, so the key always matches the name of a property of
        // this class.
        AddInput(new TextDialogInput(nameof(Firstname), R.Firstname.Get()));
        AddInput(new TextDialogInput(nameof(Lastname), R.Lastname.Get()));
        AddInput(new DateDialogInput(nameof(Birthdate), R.Birthdate.Get()));
        AddInput(new ItemDialogInput(nameof(Gender), R.Gender.Get(), typeof(Gender)));
        AddInput(new EditableItemDialogInput(nameof(Club), R.Club.Get(), clubs));
        AddInput(new EditableItemDialogInput(nameof(District), R.Dist.Get(), districts));
        AddInput(new EditableItemDialogInput(nameof(Team), R.Team.Get(), teams));
        AddInput(new EditableItemDialogInput(nameof(Nation), R.Nation.Get(), nations));
        AddInput(new TextDialogInput(nameof(FISCode), R.FISCode.Get()));
        
        // With seeding off, Seed gets no input and so keeps its initial null.
        if (Properties.Settings.Default.EnableSeeding)
            AddInput(new TextDialogInput(nameof(Seed), R.Seed.Get()));

        // Set after the inputs are added. The setter raises a change only when the remembered
        // gender differs from the current value.
        Gender = _defaultGender;
    }
    
    [Required(ErrorMessage = "Required")]
    public string? Firstname
    {
        get => field;
        set
        {
            // The ordinal comparison makes a change in letter case alone count as a change and
            // raise a notification.
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    [Required(ErrorMessage = "Required")]
    public string? Lastname
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public DateTime? Birthdate
    {
        get => field;
        set
        {
            // Equals on a nullable compares presence as well as value, so going from null to a
            // date, or back, counts as a change.
            if (field.Equals(value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    [PositiveInt(true)]
    public int? FISCode
    {
        get => field;
        set
        {
            if (field.Equals(value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public string? Club
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public string? District
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public string? Team
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public string? Nation
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    [PositiveInt(true)]
    public int? Seed
    {
        get => field;
        set
        {
            if (field.Equals(value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public Gender Gender
    {
        get => field;
        set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stores the current gender in the static field, so the next DataCompetitorDialogVm opens with
    /// it preselected.
    /// </summary>
    protected override void Closing() => _defaultGender = Gender;
}
