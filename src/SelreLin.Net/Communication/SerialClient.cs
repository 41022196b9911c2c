/*
 * Wraps a SerialPort as an IClient that opens the port on Start. Whatever text the port has
 * buffered when its DataReceived fires is passed on as one event.
 */
using System.IO.Ports;
using Serilog;

namespace SelreLin.Net.Communication;

public class SerialClient : IClient
{
    public SerialClient(SerialPort port)
    {
        Port = port;
        Port.DataReceived += Port_DataReceived;
    }

    public SerialPort Port { get; }

    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    public void Start() => Port.Open();

    public void Stop()
    {
        // Closing only an open port lets Stop run twice, or before Start.
        if (Port.IsOpen)
            Port.Close();
    }

    public void Send(string data) => Port.Write(data);

    private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            var data = Port.ReadExisting();
            if (data.Length > 0)
                DataReceived?.Invoke(this, new DataReceivedEventArgs(data));
        }
        catch (Exception ex)
        {
            // Read errors are logged, so they don't escape from the port's event handler.
            Log.Warning(ex, "Read serial port {Port}", Port.PortName);
        }
    }
}
