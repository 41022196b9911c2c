/*
 * Offers the competition's classes in a single picker and preselects the first one. With no
 * classes, the selection starts as null and the Required rule on Class applies.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SelreLin.App.ViewModel.Dialogs;

public class ClassSelectionDialogVm : InputDialogVm
{
    public ClassSelectionDialogVm(Competition competition, Func<ClassVm> addClass)
    {
        // View models are looked up for the entity classes and sorted by DisplayName, the same
        // property the picker shows.
        var classes = competition.Classes.FindVm<ClassVm>().OrderBy(x => x.DisplayName).ToList();
        var dialogInput = new ItemDialogInput(
            propertyName: nameof(Class),
            label: R.Class.Get(),
            collection: classes,
            labelProp: nameof(ClassVm.DisplayName),
            addAction: addClass
        );
        AddInput(dialogInput);

        Class = classes.FirstOrDefault();
    }

    [Required]
    public ClassVm? Class
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            
            OnPropertyChanged(nameof(Class));
        }
    }
}
