/*
 * Typed view-model base that keeps a strongly typed reference to its device.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelreLin.Core.Timing;

internal class TimingDeviceVm<TDevice> : TimingDeviceVmBase
    where TDevice : SelreLin.Timing.TimingDevice
{
    public TimingDeviceVm(TDevice device) : base(device)
    {
        Device = device;
    }

    public TDevice Device { get; }
}
