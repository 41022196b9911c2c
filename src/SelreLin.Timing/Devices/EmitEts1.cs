using SelreLin.Net.Communication;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Emit ets1 station
    /// </summary>
    [SerialConnectionMethod, TimingDevice("ETS1", TimingType.Split, TimingType.Finish)]
    public class EmitEts1 : EmitDevice
    {
    }
}
