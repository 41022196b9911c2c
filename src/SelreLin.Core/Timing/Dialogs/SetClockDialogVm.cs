/*
 * View model for a dialog that asks for a time of day. The last time entered is kept in a static
 * field so the next dialog opens with it, starting from midnight.
 */
using SelreLin.Core.Properties;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.Core.Timing.Dialogs;

public class SetClockDialogVm : InputDialogVm
{
    private TimeOnly _Time;

    public SetClockDialogVm()
    {
        Inputs.Add( new TimeDialogInput( "Time", R.Time.Get(), "HH:mm:ss" ) );

        Time = _defaultTime;
    }

    public TimeOnly Time
    {
        get => _Time;
        set
        {
            if ( _Time == value )
                return;
            _Time = value;
            OnPropertyChanged( nameof(Time) );
        }
    }

    protected override void Closing()
    {
        // Runs whatever the dialog result, so even a cancelled value becomes the next default.
        _defaultTime = Time;
    }

    /// <summary>
    /// TimeOnly.MinValue is 00:00:00, shown first until a dialog closes.
    /// </summary>
    private static TimeOnly _defaultTime = TimeOnly.MinValue;
}
