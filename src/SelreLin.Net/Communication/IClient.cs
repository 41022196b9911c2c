namespace SelreLin.Net.Communication;

/// <summary>
/// Transport of a device or peer: raises the text it receives, sends text.
/// </summary>
public interface IClient
{
    event EventHandler<DataReceivedEventArgs>? DataReceived;

    void Start();

    void Stop();

    void Send(string data);
}

public class DataReceivedEventArgs(string data) : EventArgs
{
    public string Data { get; } = data;
}
