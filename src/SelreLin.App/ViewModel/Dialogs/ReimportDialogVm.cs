/*
 * Builds the reimport dialog with two check-box inputs: keep existing data (on by default) and
 * reimport judges (off). When the source competition has more than one class, it also offers a
 * multi-select list of those classes, each wrapped with a display name. For team competitions,
 * only classes matching an existing team class are preselected; otherwise all are. SelectedClasses
 * unwraps the chosen entries back to source classes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static SelreLin.Core.ImportExport.SportsAdmin;
using SelreLin.App.Data.Entities;
using static SelreLin.App.ImportExport.SportsAdmin;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel.Dialogs;
using FontAwesome5;

namespace SelreLin.App.ViewModel.Dialogs;

public class ReimportDialogVm : InputDialogVm
{
    public ReimportDialogVm(SaCompetition saCompetition, Competition competition)
    {
        AddInput(new BoolDialogInput(nameof(KeepExisting), Localization.Properties.R.LeaveExistingData.Get(), 10));
        AddInput(new BoolDialogInput(nameof(ImportFunctionaries), Localization.Properties.R.DialogReimportJudges.Get(), 10));

        KeepExisting = true;
        var saClasses = saCompetition.Classes.Select(saClass =>
            new SaClassVm { Class = saClass, DisplayName = FormatClassName(saCompetition, saClass) }).ToList();

        // With zero or one class, no list is offered and every class is selected as is.
        if (saClasses.Count > 1)
        {
            AddInput(new MultiListDialogInput(nameof(SelectedClassesList), Localization.Properties.R.Classe.Get(),
                saClasses, nameof(SaClassVm.DisplayName)));

            SelectedClassesList = saClasses.Where(classVm =>
            {
                if (!saCompetition.IsTeams)
                    return true;
                // Matching calls Equivalent with the formatted display name, not with the source
                // class object.
                return competition.TeamClasses.Any(teamClass => teamClass.Equivalent(classVm.DisplayName));
            }).ToList();
        }
        else
        {
            SelectedClassesList = saClasses;
        }
    }

    private bool keepExisting;
    private bool importFunctionaries;
    private IList? selectedClassList;

    public bool KeepExisting
    {
        get => keepExisting;
        set
        {
            if (keepExisting == value) return;
            keepExisting = value;
            OnPropertyChanged();
        }
    }

    public bool ImportFunctionaries
    {
        get => importFunctionaries;
        set
        {
            if (importFunctionaries == value) return;
            importFunctionaries = value;
            OnPropertyChanged();
        }
    }

    public IList? SelectedClassesList
    {
        get => selectedClassList;
        set
        {
            if (Equals(selectedClassList, value)) return;
            selectedClassList = value;
            // SelectedClasses is derived from this list, so its notification is raised as well.
            OnPropertyChanged(nameof(SelectedClasses));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Assumes every item is a SaClassVm, as the constructor supplies.
    /// </summary>
    public IEnumerable<SaClass> SelectedClasses => SelectedClassesList.Cast<SaClassVm>().Select(x => x.Class);

    /// <summary>
    /// Pairs a source class with the text shown in the list; the list input is given DisplayName as
    /// the property to display.
    /// </summary>
    private class SaClassVm : PropertyChangedBase
    {
        private SaClass saClass = default!;
        private string displayName = null!;

        public required SaClass Class
        {
            get => saClass;
            init
            {
                if (Equals(saClass, value)) return;
                saClass = value;
                OnPropertyChanged();
            }
        }

        public required string DisplayName
        {
            get => displayName;
            init
            {
                if (displayName == value) return;
                displayName = value;
                OnPropertyChanged();
            }
        }
    }
}
