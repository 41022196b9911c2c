/*
 * Page view model for editing the officials of each hill in a competition. HillsInfo lists the
 * hills' officials records, and SelectedHill is the target of every command. The RelayCommand
 * methods copy and paste a hill's data through a private HillInfo clipboard, swap two rows, or
 * fill a row or style-judge slot from imported functionaries. Changing SelectedHill re-raises the
 * command properties so bound controls re-evaluate them. Dispose detaches the wrapped view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;

namespace SelreLin.App.ViewModel.Pages;

public partial class OfficialsPageVm : CompetitionViewModel.CompetitionPageBase
{
    public int[] NumberJudgesList { get; } = { -1, 0, 1, 3, 5 };

    private HillInfoVm selectedHill;
    private bool hasClipboard;
    /// <summary>
    /// This holds a separate HillInfo filled by CopyHillInfo. HasClipboard turns true at the same
    /// time, and no member here sets it back to false.
    /// </summary>
    private HillInfo _clipboard;

    public OfficialsPageVm(CompetitionViewModel competitionContext) :
        base(competitionContext)
    {
        // Wraps the repository's hill info collection with Hill.KPoint as the selector. Dispose
        // detaches it.
        this.HillsInfo = VmRepo.HillsInfo.WrapView(x => x.Hill.KPoint);
    }

    public ViewWrapper<HillInfoVm> HillsInfo { get; }

    public HillInfoVm SelectedHill
    {
        get => selectedHill;
        set
        {
            // Reassigning the same hill does nothing. Otherwise each command property is re-raised
            // before SelectedHill itself.
            if (Equals(selectedHill, value)) return;
            selectedHill = value;
            OnPropertyChanged(nameof(CopyHillInfoCommand));
            OnPropertyChanged(nameof(PasteHillInfoCommand));
            OnPropertyChanged(nameof(CopyAllHillInfoCommand));
            OnPropertyChanged(nameof(MoveUpCommand));
            OnPropertyChanged(nameof(MoveDownCommand));
            OnPropertyChanged(nameof(ReplacePersonCommand));
            OnPropertyChanged(nameof(SelectedHill));
        }
    }

    public bool HasClipboard
    {
        get => hasClipboard;
        set
        {
            if (hasClipboard == value)
                return;
            hasClipboard = value;
            OnPropertyChanged(nameof(HasClipboard));
        }
    }

    /// <summary>
    /// A new array of ten localised designations is built on every read.
    /// </summary>
    public string[] DesignationList => new[]
    {
        R._desigTechnicalDelegate.Get(),
        R._desigAssistantTechnicalDelegate.Get(),
        R._desigChiefOfCompetition.Get(),
        R._desigRaceDirector.Get(),
        R._desigSecretary.Get(),
        R._desigChiefOfHill.Get(),
        R._desigChiefOfJudges.Get(),
        R._desigEquipmentController.Get(),
        R._desigStartReferee.Get(),
        R._desigDoctor.Get()
    };

    public void Focused()
    {
        // A hill is chosen only when none is selected, so returning to the page keeps the earlier
        // choice.
        if (SelectedHill == null)
        {
            SelectedHill = State.Competition.HillsInfoOrdered.FirstOrDefault()?.FindVm<HillInfoVm>();
        }
    }

    [method: RelayCommand]
    private void CopyHillInfo()
    {
        if (SelectedHill == null)
            return;
        // Values are copied into a fresh HillInfo instead of keeping a reference to the selected
        // model.
        _clipboard = new HillInfo();
        _clipboard.CopyFrom(SelectedHill.Model);
        HasClipboard = true;
    }

    [method: RelayCommand]
    private void PasteHillInfo()
    {
        if (SelectedHill == null)
            return;
        if (_clipboard == null)
            return;
        SelectedHill.Model.CopyFrom(_clipboard);
    }

    [method: RelayCommand]
    private void CopyAllHillInfo()
    {
        if (SelectedHill == null)
            return;
        // This replaces the clipboard with the selected hill, then copies it onto every hill in
        // the view, including the selected one.
        CopyHillInfo();
        if (_clipboard == null)
            return;
        foreach (var hillVm in HillsInfo.ViewItems)
        {
            hillVm.Model.CopyFrom(_clipboard);
        }
    }

    [method: RelayCommand]
    private void MoveUp(string num)
    {
        // The parameter is a row index as text. Null or non-numeric input does nothing, and "3"
        // swaps row 3 with row 2. The range is not checked here.
        if (!int.TryParse(num ?? "", out var iNum))
            return;
        SwapPerson(iNum, iNum - 1);
    }

    [method: RelayCommand]
    private void MoveDown(string num)
    {
        if (!int.TryParse(num ?? "", out var iNum))
            return;
        SwapPerson(iNum, iNum + 1);
    }

    /// <summary>
    /// The designation, person and jury flag of row a are saved first. Row b's values are then
    /// written into a, and the saved values into b. Nothing happens without a selected hill.
    /// </summary>
    private void SwapPerson(int a, int b)
    {
        if (SelectedHill == null)
            return;
        var hillInfo = SelectedHill.Model;
        string designation = hillInfo.GetDesignation(a),
            person = hillInfo.GetPerson(a);
        bool jury = hillInfo.GetJury(a);

        hillInfo.SetDesignation(a, hillInfo.GetDesignation(b));
        hillInfo.SetPerson(a, hillInfo.GetPerson(b));
        hillInfo.SetJury(a, hillInfo.GetJury(b));
        hillInfo.SetDesignation(b, designation);
        hillInfo.SetPerson(b, person);
        hillInfo.SetJury(b, jury);
    }

    [method: RelayCommand]
    private void ReplacePerson(string param)
    {
        List<ParsedFunctionary> functionaries;
        try
        {
            // If loading fails, the error is logged and shown, and the command stops.
            functionaries = SportsAdmin.LoadImportedFunctionaries(State.Competition);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Load imported functionaries");
            DialogUtils.ShowErrorDialog(ex);
            return;
        }

        // With no functionaries loaded, only a message is shown.
        if (functionaries == null || !functionaries.Any())
        {
            MessageBox.Show(R._msgImportFunctionaries.Get());
            return;
        }

        // A non-numeric parameter such as "A" targets a style-judge slot, and a number targets an
        // officials row. The list shows only functionaries whose Style flag matches.
        var isStyle = !int.TryParse(param ?? "", out var iParam);

        var listVm =
            new ListDialogVm<FunctionaryVm>(
                functionaries.Where(x => x.Style == isStyle).Select(x => new FunctionaryVm(x)), "DisplayString");
        // The command continues only when the dialog returns true. Cancel or null aborts it.
        if (new ListDialogService().ShowDialog(R._lbReplacePerson.Get(), listVm) != true)
            return;

        // The selection is checked again after the modal dialog closes.
        if (SelectedHill == null)
            return;
        // With no item chosen, person and desig are null, so the target slot is cleared.
        var person = listVm.SelectedItem?.Functionary.Name;
        var desig = listVm.SelectedItem?.Functionary.Role;
        if (isStyle)
        {
            // Only the letters A to E are handled. Any other non-numeric parameter changes
            // nothing.
            switch (param)
            {
                case "A":
                    SelectedHill.JudgeA = person;
                    break;
                case "B":
                    SelectedHill.JudgeB = person;
                    break;
                case "C":
                    SelectedHill.JudgeC = person;
                    break;
                case "D":
                    SelectedHill.JudgeD = person;
                    break;
                case "E":
                    SelectedHill.JudgeE = person;
                    break;
            }
        }
        else
        {
            // The row takes the functionary's role as its designation, and its jury flag is left
            // unchanged.
            SelectedHill.Model.SetDesignation(iParam, desig);
            SelectedHill.Model.SetPerson(iParam, person);
        }
    }

    public override void Dispose()
    {
        HillsInfo.Detach();
        base.Dispose();
    }

    /// <summary>
    /// Wraps a parsed functionary for the list dialog. DisplayString is the member the dialog is
    /// given, and it renders as "(Role) - Name".
    /// </summary>
    private class FunctionaryVm : PropertyChangedBase
    {
        public FunctionaryVm(ParsedFunctionary functionary)
        {
            Functionary = functionary;
        }

        public ParsedFunctionary Functionary { get; }

        public string DisplayString => "(" + Functionary.Role + ") - " + Functionary.Name;
    }
}
