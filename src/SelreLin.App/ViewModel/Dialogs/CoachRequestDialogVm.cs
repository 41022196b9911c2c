/*
 * Backs a dialog that asks for two numbers, gate and jury gate, shown as one grouped pair of
 * number inputs bound by property name. Each setter raises change notification only when the value
 * really differs.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.Core.Properties;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class CoachRequestDialogVm : InputDialogVm {
    private int? _gate;
    private int? _juryGate;

    public CoachRequestDialogVm(int? gate, int? juryGate) {
        var inputGroup = new DialogInputGroup(new DialogInput[] {
            new NumberDialogInput(nameof(Gate), R.Gate.Get()),
            new NumberDialogInput(nameof(JuryGate), R.JuryGate.Get())
        });
        AddInput(inputGroup);
        Gate = gate;
        JuryGate = juryGate;
    }


    /// <summary>
    /// A null value fails Required validation, so any null passed to the constructor has to be
    /// filled in.
    /// </summary>
    [Required]
    public int? Gate {
        get => _gate;
        set {
            if (_gate == value) return;
            _gate = value;
            OnPropertyChanged();
        }
    }

    [Required]
    public int? JuryGate {
        get => _juryGate;
        set {
            if (_juryGate == value) return;
            _juryGate = value;
            OnPropertyChanged();
        }
    }
}
