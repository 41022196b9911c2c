using SelreLin.Net.Communication;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Emit ecb1 station
    /// </summary>
    [SerialConnectionMethod, TimingDevice("ECB1", TimingType.Finish, TimingType.Split)]
    public class EmitEcb1 : EmitDevice
    {
    }
}
