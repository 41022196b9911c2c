/*
 * Base view model that wraps a TimingDevice for display. It tracks whether the device runs, builds
 * a status text and builds a list of actions. Subclasses add actions through GenerateActions and
 * change start and stop through OnConnect and OnDisconnect. Connected is set only from the
 * device's StatusChanged event, so Connect and Disconnect act on the device and the UI follows
 * once the event fires. StartStopMode only changes the labels between Connect/Disconnect and
 * Start/Stop.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using FontAwesome5;
using SelreLin.Core.Properties;
using SelreLin.Core.ViewModel;
using SelreLin.MVVM;
using SelreLin.Timing;

namespace SelreLin.Core.Timing;

[ExcludeFromCodeCoverage]
public partial class TimingDeviceVmBase : PropertyChangedBase
{
    private bool _StartStopMode;
    private bool _Connected;
    private string? _Description;
    private string? _DetailString;
    private Action? _RemoveAction;
    private Action? _ConfigureAction;

    public TimingDeviceVmBase( TimingDevice timingDevice )
    {
        TimingDevice = timingDevice;
        // This subscription is the only path that updates Connected.
        TimingDevice.StatusChanged += TimingDevice_StatusChanged;

        // Starts empty. Subclasses read keys from it, for example "DataStartTime" in
        // EmitEts1GprsVm.
        CustomProperties = new Dictionary<string, object>();
    }

    public bool StartStopMode
    {
        get => _StartStopMode;
        protected set
        {
            if ( _StartStopMode == value )
                return;
            _StartStopMode = value;
            // StatusString depends on this flag, so it is refreshed as well.
            OnPropertyChanged( nameof(StatusString) );
            OnPropertyChanged( nameof(StartStopMode) );
        }
    }

    public Dictionary<string, object> CustomProperties { get; }

    public TimingDevice TimingDevice { get; }

    public bool Connected
    {
        get => _Connected;
        private set
        {
            if ( _Connected == value )
                return;
            _Connected = value;
            OnPropertyChanged( nameof(StatusString) );
            // Notifies the generated ToggleCommand, whose behaviour depends on Connected.
            OnPropertyChanged( nameof(ToggleCommand) );
            OnPropertyChanged( nameof(Connected) );
        }
    }

    public string? Description
    {
        get => _Description;
        set
        {
            if ( string.Equals( _Description, value, StringComparison.Ordinal ) )
                return;
            _Description = value;
            OnPropertyChanged( nameof(Description) );
        }
    }

    public string? DetailString
    {
        get => _DetailString;
        set
        {
            if ( string.Equals( _DetailString, value, StringComparison.Ordinal ) )
                return;
            _DetailString = value;
            OnPropertyChanged( nameof(DetailString) );
        }
    }

    public Action? RemoveAction
    {
        get => _RemoveAction;
        set
        {
            if ( Equals( _RemoveAction, value ) )
                return;
            _RemoveAction = value;
            OnPropertyChanged( nameof(RemoveAction) );
        }
    }

    public Action? ConfigureAction
    {
        get => _ConfigureAction;
        set
        {
            if ( Equals( _ConfigureAction, value ) )
                return;
            _ConfigureAction = value;
            OnPropertyChanged( nameof(ConfigureAction) );
        }
    }

    public string Name => TimingDevice.Name;

    /// <summary>
    /// Running and Stopped are used in start/stop mode, Connected and Disconnected otherwise; a
    /// stopped Limetime device named "A" reads "A Stopped".
    /// </summary>
    public string StatusString => Name + " " + ( Connected
        ? StartStopMode
            ? R.Running.Get()
            : R.Connected.Get()
        : StartStopMode
            ? R.Stopped.Get()
            : R.Disconnected.Get() );

    public LocalizedTimingType Type => TimingDevice.Type.ToLocalized();

    /// <summary>
    /// Order: the toggle entry, Configure if set, subclass actions, then Remove if set. Each
    /// enumeration creates new actions, so enabled flags reflect the state at that moment.
    /// </summary>
    public IEnumerable<TimingDeviceAction> Actions
    {
        get
        {
            // A running device offers a red stop entry; otherwise a manual Connect(false) is
            // offered in green.
            if ( Connected )
                yield return new TimingDeviceAction( true, Disconnect, StartStopMode ? R.Stop.Get() : R.Disconnect.Get(), EFontAwesomeIcon.Solid_Stop,
                                                     Colors.Red );
            else
                yield return new TimingDeviceAction( true, () => Connect( false ), StartStopMode ? R.Start.Get() : R.Connect.Get(),
                                                     EFontAwesomeIcon.Solid_CircleNotch, Color.FromRgb( 64, 168, 81 ) );

            if ( ConfigureAction != null )
                yield return new TimingDeviceAction( true, ConfigureAction, R.Configure.Get(), EFontAwesomeIcon.Solid_Cog );

            foreach ( var t in GenerateActions() )
                yield return t;

            if ( RemoveAction != null )
                yield return new TimingDeviceAction( true, RemoveAction, R.RemoveDevice.Get(), EFontAwesomeIcon.Solid_TrashAlt, Colors.Red );
        }
    }

    protected virtual IEnumerable<TimingDeviceAction> GenerateActions()
    {
        yield break;
    }

    public void Connect( bool automatic )
    {
        try
        {
            // Errors from OnConnect are caught below and shown in a dialog, so callers never see
            // them.
            OnConnect( automatic );
            SetPropertyChanged( nameof(StatusString) );
        }
        catch ( Exception ex )
        {
            Common.ShowErrorDialog( ex, R.MsgDeviceConnectError.Get() );
        }
    }

    public void Disconnect()
    {
        try
        {
            OnDisconnect();
            SetPropertyChanged( nameof(StatusString) );
        }
        catch ( Exception ex )
        {
            Common.ShowErrorDialog( ex, R.MsgDeviceDisconnectError.Get() );
        }
    }

    /// <summary>
    /// Override point for subclasses; Limetime first checks that a race is selected.
    /// </summary>
    protected virtual void OnConnect( bool automatic )
    {
        TimingDevice.Start();
    }

    protected virtual void OnDisconnect()
    {
        TimingDevice.Stop();
    }

    /// <summary>
    /// The CommunityToolkit generator creates a ToggleCommand property from this method.
    /// </summary>
    [RelayCommand]
    private void Toggle()
    {
        if ( Connected )
            Disconnect();
        else
            Connect( false );
    }

    private void TimingDevice_StatusChanged( object? sender, EventArgs e )
    {
        // Reads Running from the device; the notifications that follow refresh the status text and
        // rebuild the action list.
        Connected = TimingDevice.Running;
        SetPropertyChanged( nameof(Connected) );
        SetPropertyChanged( nameof(StatusString) );
        SetPropertyChanged( nameof(Actions) );
    }
}
