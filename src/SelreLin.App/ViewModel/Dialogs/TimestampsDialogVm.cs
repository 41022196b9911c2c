/*
 * Holds editable copies of a Jump's green time, speed time and timestamp, landing timestamp and
 * landing fallback flag for an input dialog. The constructor registers one input for each
 * property, tied to it by the property's name, and then copies the values from the jump. Nothing
 * here writes the values back, so the caller reads the properties once the dialog closes. Each
 * setter raises a change notification only when the value really differs.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class TimestampsDialogVm : InputDialogVm
{
    public TimestampsDialogVm(Jump jump)
    {
        // Both date-time inputs use the same pair of format strings, one with the date and one
        // time-only, and each label joins a localized name with a lowercased localized unit.
        AddInput(new DateTimeDialogInput(nameof(GreenTime), $"{R.Green.Get()} ({R.Time.Get().ToLower()})", "yyyy-MM-dd HH:mm:ss.fff", "HH:mm:ss.fff"));
        AddInput(new DialogInputGroup(
            [
                new DateTimeDialogInput(nameof(SpeedTime), $"{R.ReSpeed.Get()} ({R.Time.Get().ToLower()})", "yyyy-MM-dd HH:mm:ss.fff", "HH:mm:ss.fff"),
                new NumberDialogInput(nameof(SpeedTimestamp), $"{R.ReSpeed.Get()} ({R.Timestamp.Get().ToLower()})")
            ],
            null,
            10));
        AddInput(new DialogInputGroup(
            [
                new NumberDialogInput(nameof(LandingTimestamp), $"{R.Landing.Get()} ({R.Timestamp.Get().ToLower()})"),
                new BoolDialogInput(nameof(LandingTimestampFallback), R.Fallback.Get(), 5)
            ],
            null,
            10));

        // These assignments run after the inputs are registered; because the backing fields start
        // as null or false, a jump value that is null or false raises no notification here.
        GreenTime = jump.GreenTime;
        SpeedTime = jump.SpeedTime;
        SpeedTimestamp = jump.SpeedTimestamp;
        LandingTimestamp = jump.LandingTimestamp;
        LandingTimestampFallback = jump.LandingTimestampFallback;
    }

    #region GreenTime
    private DateTime? _GreenTime;
    public DateTime? GreenTime
    {
        get => _GreenTime;
        set
        {
            // Nullable.Equals counts two nulls as equal but null against a value as different, so
            // clearing a set time still notifies.
            if (Nullable.Equals(_GreenTime, value))
            {
                return;
            }

            _GreenTime = value;
            OnPropertyChanged(nameof(GreenTime));
        }
    }
    #endregion // GreenTime
    #region SpeedTime
    private DateTime? _SpeedTime;
    public DateTime? SpeedTime
    {
        get => _SpeedTime;
        set
        {
            if (Nullable.Equals(_SpeedTime, value))
            {
                return;
            }

            _SpeedTime = value;
            OnPropertyChanged(nameof(SpeedTime));
        }
    }
    #endregion // SpeedTime
    #region SpeedTimestamp
    private long? _SpeedTimestamp;
    public long? SpeedTimestamp
    {
        get => _SpeedTimestamp;
        set
        {
            if (Nullable.Equals(_SpeedTimestamp, value))
            {
                return;
            }

            _SpeedTimestamp = value;
            OnPropertyChanged(nameof(SpeedTimestamp));
        }
    }
    #endregion // SpeedTimestamp
    #region LandingTimestamp
    private long? _LandingTimestamp;
    public long? LandingTimestamp
    {
        get => _LandingTimestamp;
        set
        {
            if (Nullable.Equals(_LandingTimestamp, value))
            {
                return;
            }

            _LandingTimestamp = value;
            OnPropertyChanged(nameof(LandingTimestamp));
        }
    }
    #endregion // LandingTimestamp
    #region LandingTimestampFallback
    private bool _LandingTimestampFallback;
    public bool LandingTimestampFallback
    {
        get => _LandingTimestampFallback;
        set
        {
            // The flag is not nullable, so a plain comparison gives the same early return and
            // skips redundant notifications.
            if (_LandingTimestampFallback == value)
            {
                return;
            }

            _LandingTimestampFallback = value;
            OnPropertyChanged(nameof(LandingTimestampFallback));
        }
    }
    #endregion // LandingTimestampFallback
}
