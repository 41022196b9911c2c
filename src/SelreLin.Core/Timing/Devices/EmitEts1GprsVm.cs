/*
 * View model for an EmitEts1Gprs device. Its single action opens a dialog for a start time, tag
 * and timeout, then asks the device for the data from that point.
 */
using System.Diagnostics.CodeAnalysis;
using FontAwesome5;
using SelreLin.Core.Timing.Dialogs;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.ViewModel;
using SelreLin.Timing.Devices;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class EmitEts1GprsVm : TimingDeviceVm<EmitEts1Gprs>
{
    public EmitEts1GprsVm( EmitEts1Gprs device ) : base( device )
    {
        // Makes the base class label the toggle Start/Stop and the status Running/Stopped instead
        // of Connect/Disconnect.
        StartStopMode = true;
    }

    protected override IEnumerable<TimingDeviceAction> GenerateActions()
    {
        yield return new TimingDeviceAction( true, ReadAll, R.ReadTimes.Get(), EFontAwesomeIcon.Solid_ListUl );
    }

    private void ReadAll()
    {
        // Uses "DataStartTime" only if present and holding a DateTime; any other stored type
        // becomes null through the 'as' cast.
        var startTime = CustomProperties.ContainsKey( "DataStartTime" ) ? CustomProperties["DataStartTime"] as DateTime? : null;

        var vm = new GprsReadDialogVm( startTime );
        var ret = new InputDialogService().ShowDialog( R.ReadTimes.Get(), vm );

        if ( ret == true )
            Device.RequestFrom( vm.Time, vm.Tag, TimeSpan.FromSeconds( vm.Timeout ) );
    }
}
