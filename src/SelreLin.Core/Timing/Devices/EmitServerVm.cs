/*
 * Shared view model for Emit devices that adds four actions: sync the clock, set the clock, read
 * times and clear memory. Each action is enabled only while the device runs. Both clock actions
 * end in the same SetClock(TimeOnly) overload, which writes the time to the device and then
 * reports it in a message box.
 */
using System.Diagnostics.CodeAnalysis;
using FontAwesome5;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.Timing.Dialogs;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Dialogs;
using SelreLin.Timing.Devices;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class EmitServerVm<T> : TimingDeviceVm<T>
    where T : EmitDevice
{
    public EmitServerVm( T device ) : base( device )
    {
    }

    protected override IEnumerable<TimingDeviceAction> GenerateActions()
    {
        yield return new TimingDeviceAction( Device.Running, SyncClock, R.SynchronizeClock.Get(), EFontAwesomeIcon.Solid_SyncAlt );
        yield return new TimingDeviceAction( Device.Running, SetClock, R.SetClock.Get(), EFontAwesomeIcon.Solid_Stopwatch );
        yield return new TimingDeviceAction( Device.Running, ReadTimes, R.ReadTimes.Get(), EFontAwesomeIcon.Solid_ListUl );
        yield return new TimingDeviceAction( Device.Running, ClearData, R.ClearData.Get(), EFontAwesomeIcon.Solid_History );
    }

    private void SyncClock()
    {
        // Sends only the current local time of day; the date part of DateTime.Now is dropped.
        SetClock( DateTime.Now.ToTimeOnly() );
    }

    private void SetClock()
    {
        var vm = new SetClockDialogVm();
        var ret = new InputDialogService().ShowDialog( R.SetClock.Get(), vm );

        // Only an explicit true confirms; false or null leave the clock untouched.
        if ( ret == true )
            SetClock( vm.Time );
    }

    private void SetClock( TimeOnly time )
    {
        Device.SetClock( time );
        // Shown after Device.SetClock returns, so an exception from the device skips this message.
        System.Windows.MessageBox.Show( string.Format( R.MsgClockSetTo.Get(), time.ToString( "HH:mm:ss" ) ) );
    }

    private void ReadTimes()
    {
        // Checked again because the action list is built from an earlier Running value.
        if ( !Device.Running )
            return;

        var vm = new NumberDialogVm<int>( 1, R.ReadFromMessageNumber.Get(), 0 );
        var ret = new InputDialogService().ShowDialog( R.ReadTimes.Get(), vm );

        // The chosen number is passed as the message number from which the device spools.
        if ( ret == true )
            Device.SpoolFrom( vm.Value );
    }

    private void ClearData()
    {
        // The dialog defaults to No, and any answer other than Yes returns before memory is
        // cleared.
        if ( System.Windows.MessageBox.Show( R.AreYouSure.Get(), R.ClearData.Get(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning,
                                             System.Windows.MessageBoxResult.No ) != System.Windows.MessageBoxResult.Yes )
            return;

        Device.ClearMemory();
    }
}
