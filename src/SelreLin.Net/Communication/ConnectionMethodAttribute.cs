/*
 * Attributes that describe how a device connects: over a serial port, through a GPRS host or
 * through a Limetime host.
 */
using System.IO.Ports;

namespace SelreLin.Net.Communication;

/// <summary>
/// How a device class connects; a null setting is asked from the user.
/// </summary>
public abstract class ConnectionMethodAttribute : Attribute;

/// <summary>
/// The parameterless form leaves every serial setting null.
/// </summary>
public class SerialConnectionMethod : ConnectionMethodAttribute
{
    public SerialConnectionMethod()
    {
    }

    /// <summary>
    /// Only the baud rate and the handshake can be set here; every other serial setting stays null.
    /// </summary>
    public SerialConnectionMethod(int baudRate, Handshake handshake)
    {
        BaudRate = baudRate;
        Handshake = handshake;
    }

    public string? PortName { get; }
    public int? BaudRate { get; }
    public int? DefaultBaudRate { get; }
    public Parity? Parity { get; }
    public StopBits? StopBits { get; }
    public Handshake? Handshake { get; }
}

public class GprsConnectionMethod(string host) : ConnectionMethodAttribute
{
    public string Host { get; } = host;
    public string? SerialNumber { get; }
}

public class LimetimeConnectionMethod(string host) : ConnectionMethodAttribute
{
    public string Host { get; } = host;
}
