/*
 * View model for an EmitEtr3 device. It adds actions that sync or set the device's reference time
 * and read all times. The detail line shows the current reference time and is refreshed whenever
 * the device raises ReferenceTimeChanged.
 */
using System.Diagnostics.CodeAnalysis;
using FontAwesome5;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.Timing.Dialogs;
using SelreLin.Core.ViewModel;
using SelreLin.MVVM.Dialogs;
using SelreLin.Timing.Devices;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class EmitEtr3Vm : TimingDeviceVm<EmitEtr3>
{
    public EmitEtr3Vm( EmitEtr3 device ) : base( device )
    {
        // Keeps DetailString in step with the device. The constructor call after it fills the
        // detail line before any event arrives.
        device.ReferenceTimeChanged += Device_ReferenceTimeChanged;
        UpdateDetailString();
    }

    protected override IEnumerable<TimingDeviceAction> GenerateActions()
    {
        yield return new TimingDeviceAction( true, SyncReferenceTime, R.SyncReferenceTime.Get(), EFontAwesomeIcon.Solid_SyncAlt );
        yield return new TimingDeviceAction( true, SetReferenceTime, R.SetReferenceTime.Get(), EFontAwesomeIcon.Solid_Stopwatch );
        // Only enabled while the device is running. The flag is read each time the base class
        // enumerates Actions, which happens again after every status change.
        yield return new TimingDeviceAction( Device.Running, ReadAll, R.ReadAllTimes.Get(), EFontAwesomeIcon.Solid_ListUl );
    }

    private void SyncReferenceTime()
    {
        try
        {
            // Only sends a request. The new reference time arrives later through
            // ReferenceTimeChanged.
            Device.RequestRunningTime();
        }
        catch ( Exception ex )
        {
            Common.ShowErrorDialog( ex, R.SyncReferenceTime.Get() );
        }
    }

    private void SetReferenceTime()
    {
        var vm = new SetClockDialogVm();
        var ret = new InputDialogService().ShowDialog( R.SetClock.Get(), vm );

        // ShowDialog returns a nullable bool, so both false and null count as cancel and leave the
        // device unchanged.
        if ( ret == true )
            Device.SetReferenceTime( vm.Time );
    }

    private void ReadLast()
    {
        if ( !Device.Running )
            return;

        var vm = new NumberDialogVm<int>( 1, R.NumberOfTimes.Get(), 1, EmitEtr3.MaxMessageNumber );
        var ret = new InputDialogService().ShowDialog( R.ReadLastTimes.Get(), vm );

        if ( ret == true )
            Device.ReadLast( vm.Value );
    }

    private void ReadAll()
    {
        Device.ReadAll();
    }

    private void Device_ReferenceTimeChanged( object? sender, EventArgs e )
    {
        UpdateDetailString();
    }

    private void UpdateDetailString()
    {
        // A null reference time shows the "not synchronized" text; otherwise the time is shown as,
        // for example, "14:05:09".
        DetailString = Device.ReferenceTime?.ToString( "HH:mm:ss" ) ?? R.NotSynchronized.Get();
    }
}
