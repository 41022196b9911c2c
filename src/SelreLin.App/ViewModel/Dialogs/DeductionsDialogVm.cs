/*
 * Collects the flight, landing and outrun style deductions in one grouped input. Each is a decimal
 * from 0 up to the MaxStyleDeduction setting, in steps of 0.5, shown with one decimal place. The
 * constructor copies the passed values in, and a null argument leaves that property null.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class DeductionsDialogVm : InputDialogVm
{
    public DeductionsDialogVm(decimal? flight, decimal? landing, decimal? outrun)
    {
        // Example: a setting of 5 gives each field the range 0 to 5, with values such as 0.5 or
        // 2.0.
        var maxd = (decimal) Properties.Settings.Default.MaxStyleDeduction;
        
        AddInput(new DialogInputGroup([
            new DecimalDialogInput(nameof(Flight), R.Flight.Get(), 0m, maxd, "0.0", .5m),
            new DecimalDialogInput(nameof(Landing), R.Landings.Get(), 0m, maxd, "0.0", .5m),
            new DecimalDialogInput(nameof(Outrun), R.Outrun.Get(), 0m, maxd, "0.0", .5m),
        ]));
        
        Flight = flight;
        Landing = landing;
        Outrun = outrun;
    }
    
    [Style(true)]
    public decimal? Flight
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
    
    [Style(true)]
    public decimal? Landing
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
    
    [Style(true)]
    public decimal? Outrun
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
}
