/*
 * Asks for a class and a round. The round choice is shown only when no round was passed in. The
 * first class of ClassesOrdered is preselected, and classes are listed by DisplayName.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class EwoxxClassRoundDialogVm : InputDialogVm
{
    public EwoxxClassRoundDialogVm(Competition competition, Round? selectedRound)
    {
        AddInput(new ItemDialogInput(nameof(SelectedClass), R.Class.Get(), competition.Classes, nameof(Class.DisplayName)));

        // With a round given, the round input is left out and SelectedRound holds that round. With
        // null, the user must pick one, because SelectedRound is Required.
        if (selectedRound == null)
            AddInput(new ItemDialogInput(nameof(SelectedRound), R.Round.Get(), competition.Rounds, nameof(Round.Name)));

        SelectedClass = competition.ClassesOrdered.FirstOrDefault();
        SelectedRound = selectedRound;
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
    
    [Required]
    public Round? SelectedRound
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
