using System;
using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public abstract class ReceiverServer : ServerBase
{
    private static readonly object ReceiveLock = new();

    public event EventHandler<JudgeDataEventArgs> Received;

    protected virtual void OnReceived(JudgeDataEventArgs e)
    {
        lock (ReceiveLock)
        {
            Received?.Invoke(this, e);
        }
    }
}
