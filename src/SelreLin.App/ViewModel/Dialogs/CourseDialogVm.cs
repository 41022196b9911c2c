/*
 * Collects a course: a required name and four optional decimal measurements. Each property raises
 * a notification only when its value actually changes. The constructor registers one input per
 * property and appends a metre unit to the labels of the height and climb fields.
 */
using SelreLin.Localization.Properties;
using System.ComponentModel.DataAnnotations;

using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs {
public class CourseDialogVm : InputDialogVm
{
    #region Member Variables

    private string _Name;
    [Required(ErrorMessage = "Required")]
    public string Name
    {
        get => _Name;
        set
        {
            // Ordinal comparison, so a change in letter case alone, such as "a" to "A", still
            // counts as a change and notifies.
            if (string.Equals(_Name, value, StringComparison.Ordinal)) return;
            _Name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    private decimal? _Distance;
    public decimal? Distance
    {
        get => _Distance;
        set
        {
            // Equals on decimal compares value rather than scale, so changing 1.0 to 1.00 raises
            // no notification. The same holds for the other three measurements.
            if (Equals(_Distance, value)) return;
            _Distance = value;
            OnPropertyChanged(nameof(Distance));
        }
    }

    private decimal? _HeightDiff;
    public decimal? HeightDiff
    {
        get => _HeightDiff;
        set
        {
            if (Equals(_HeightDiff, value)) return;
            _HeightDiff = value;
            OnPropertyChanged(nameof(HeightDiff));
        }
    }

    private decimal? _MaximumClimb;
    public decimal? MaximumClimb
    {
        get => _MaximumClimb;
        set
        {
            if (Equals(_MaximumClimb, value)) return;
            _MaximumClimb = value;
            OnPropertyChanged(nameof(MaximumClimb));
        }
    }

    private decimal? _TotalClimb;
    public decimal? TotalClimb
    {
        get => _TotalClimb;
        set
        {
            if (Equals(_TotalClimb, value)) return;
            _TotalClimb = value;
            OnPropertyChanged(nameof(TotalClimb));
        }
    }

    #endregion

    #region Constructor

    public CourseDialogVm()
    {
        AddInput(new TextDialogInput(nameof(Name), R.Name.Get()));
        // Distance is the only measurement registered with an extra 0m argument, and its label
        // carries no unit.
        AddInput(new DecimalDialogInput(nameof(Distance), R.C_WalkLength.Get(), 0m));
        AddInput(new DecimalDialogInput(nameof(HeightDiff), $"{R.HeightDifference.Get()} (m)"));
        AddInput(new DecimalDialogInput(nameof(MaximumClimb), $"{R.MaximumClimb.Get()} (m)"));
        AddInput(new DecimalDialogInput(nameof(TotalClimb), $"{R.TotalClimb.Get()} (m)"));
    }

    #endregion
}
}
