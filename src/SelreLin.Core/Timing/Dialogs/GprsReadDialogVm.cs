/*
 * View model for the dialog that reads GPRS times. It collects a start time, a tag and a timeout
 * in seconds. Tag and timeout are written to static fields when the dialog closes, so the next
 * dialog opens with the last values. The start time comes from the caller or else from the current
 * time.
 */
using SelreLin.Core.Properties;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.Core.Timing.Dialogs;

public class GprsReadDialogVm : InputDialogVm
{
    private DateTime _Time;
    private string? _Tag;
    private int _Timeout;

    public GprsReadDialogVm( DateTime? defaultTime = null )
    {
        // Each input's key matches the name of a property of this class.
        Inputs.Add( new DateTimeDialogInput( "Time", R.ReadTimesAfter.Get(), "yyyy-MM-dd HH:mm:ss", "HH:mm:ss" ) );
        Inputs.Add( new DialogInputGroup( new DialogInput[]
                                          {
                                              new TextDialogInput( "Tag", R.TagNumber.Get(), R.All.Get() ),
                                              new NumberDialogInput( "Timeout", R.Timeout.Get() + " (s)", 1, 600 )
                                          }, true ) );

        // Not remembered between dialogs, unlike tag and timeout.
        Time = defaultTime ?? DateTime.Now;
        Tag = _defaultTag;
        Timeout = _defaultTimeout;
    }

    public DateTime Time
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

    public string? Tag
    {
        get => _Tag;
        set
        {
            if ( string.Equals( _Tag, value, StringComparison.Ordinal ) )
                return;
            _Tag = value;
            OnPropertyChanged( nameof(Tag) );
        }
    }

    public int Timeout
    {
        get => _Timeout;
        set
        {
            if ( _Timeout == value )
                return;
            _Timeout = value;
            OnPropertyChanged( nameof(Timeout) );
        }
    }

    protected override void Closing()
    {
        // Stores the values even on cancel, since Closing does not look at the result.
        _defaultTag = Tag;
        _defaultTimeout = Timeout;
    }

    /// <summary>
    /// Static, so shared by every instance; the tag starts as null and the timeout as 5 seconds.
    /// </summary>
    private static string? _defaultTag;
    private static int _defaultTimeout = 5;
}
