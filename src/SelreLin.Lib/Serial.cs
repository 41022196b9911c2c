using System.IO.Ports;

namespace SelreLin.Lib;

public static class Serial
{
    /// <summary>The serial ports of this machine, sorted by name.</summary>
    public static string[] GetAvailablePorts() => [.. SerialPort.GetPortNames().Order()];
}
