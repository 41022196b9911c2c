/*
 * Asks which class athletes should be imported into and whether existing entries are kept. Classes
 * are listed by DisplayName, the first class of ClassesOrdered is preselected, and keeping
 * existing entries is on by default.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class EwoxxAthleteImportDialogVm : InputDialogVm
{
    public EwoxxAthleteImportDialogVm(Competition competition)
    {
        AddInput(new ItemDialogInput(nameof(SelectedClass), R.Class.Get(), competition.Classes, nameof(Class.DisplayName)));
        AddInput(new BoolDialogInput(nameof(KeepExisting), R.KeepExistingEntries.Get()));
        KeepExisting = true;
        // FirstOrDefault gives null when the competition has no classes. The Required attribute on
        // SelectedClass then marks the choice as missing.
        SelectedClass = competition.ClassesOrdered.FirstOrDefault();
    }

    public bool KeepExisting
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
    
    [Required]
    public Class? SelectedClass
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged();
        }
    }
}
