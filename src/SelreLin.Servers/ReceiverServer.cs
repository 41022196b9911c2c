/*
 * Passes judge data to subscribers and to an optional handler while holding a lock shared by every
 * receiver server.
 */
using System;
using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public abstract class ReceiverServer : ServerBase
{
    /// <summary>
    /// Static, so events from all receiver servers in the process are delivered one at a time.
    /// </summary>
    private static readonly object ReceiveLock = new();
    private IServerHandler? _handler;

    protected ReceiverServer(IServerHandler? handler) => _handler = handler;

    public event EventHandler<JudgeDataEventArgs> Received;

    /// <summary>No event reaches the handler after this.</summary>
    public void InvalidateHandler() => _handler = null;

    /// <summary>
    /// Subscribers of Received are called before the handler, both under the shared lock.
    /// </summary>
    protected virtual void OnReceived(JudgeDataEventArgs e)
    {
        lock (ReceiveLock)
        {
            Received?.Invoke(this, e);
            _handler?.HandleJudgeEvent(e);
        }
    }
}
