/*
 * Backs a dialog that lists a competition's classes that have competitors, with a switch between
 * the ordinary and the CC competitor lists, and closes with true for Submit or false for Cancel.
 * The constructor starts ModeCc from the competition's ActualUseCcClasses and fills Classes. Each
 * later change to ModeCc rebuilds Classes through UpdateClasses. CupTypeRc is preset once from the
 * competition name.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class CupDataDialogVm : ViewModelBase, IDialogResultVmHelper
{
    private readonly Competition _competition;

    public CupDataDialogVm(Competition competition)
    {
        _competition = competition;
        Classes = [];
        // When ModeCc becomes true, the setter already rebuilds Classes. The explicit call below
        // covers the false case, where the setter returns early.
        ModeCc = CanToggleModeCc;
        UpdateClasses();
        // Example: a name of " Club RC " becomes "club rc", which ends with "rc", so CupTypeRc is
        // true. A null name becomes an empty string and gives false.
        var name = _competition.Name?.ToLower().Trim() ?? "";
        CupTypeRc = name.StartsWith("rc") || name.EndsWith("rc") || name.Contains("rekruttcup");
    }
    
    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    public Array GroupTypes => TypeExtensions.OrderedCupGroups;

    private IEnumerable<ClassVm> _classes;

    public IEnumerable<ClassVm> Classes
    {
        get => _classes;
        private set
        {
            if (Equals(_classes, value))
                return;
            
            _classes = value;
            OnPropertyChanged();
        }
    }
    
    private bool _cupTypeRc = false;

    public bool CupTypeRc
    {
        get => _cupTypeRc;
        set
        {
            if (_cupTypeRc == value) return;
            _cupTypeRc = value;
            OnPropertyChanged();
        }
    }

    public bool CanToggleModeCc => _competition.ActualUseCcClasses;
    
    private bool _modeCc = false;

    public bool ModeCc
    {
        get => _modeCc;
        set
        {
            if (value == _modeCc) return;
            
            _modeCc = value;
            OnPropertyChanged();
            UpdateClasses();
        }
    }

    private void UpdateClasses()
    {
        // Keeps only classes with at least one competitor in the list that ModeCc selects, sorted
        // by name and then by the hill's K-point.
        Classes = _competition.Classes
            .Where(x => (ModeCc ? x.AllCcCompetitors : x.Competitors).Count > 0)
            .OrderBy(x => x.Name)
            .ThenBy(x => x.Hill?.KPoint)
            .FindVm<ClassVm>();
    }

    [RelayCommand]
    private void Submit() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));

    [RelayCommand]
    private void Cancel() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
}
