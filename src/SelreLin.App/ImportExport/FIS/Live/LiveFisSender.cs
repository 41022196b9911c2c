/*
 * Sends Livetiming messages to a LiveFisConnection from a single background loop fed by a queue,
 * so callers never wait on the network. Each queued item carries the connection that was current
 * when it was posted, and each post calls Defer on the keepalive action.
 */
using System;
using SelreLin.Lib;
using Nito.AsyncEx;
using System.Threading;
using System.Threading.Tasks;

namespace SelreLin.App.ImportExport.FIS.Live;

internal class LiveFisSender
{
    private static readonly TimeSpan KeepaliveInterval = TimeSpan.FromMinutes(5);

    private readonly CancellationTokenSource _cancellation = new();

    private readonly DeferredAction _keepaliveAction;
    /// <summary>
    /// Each message is paired with its connection at Post time, so items queued before
    /// SetConnection still go to the connection they were posted for.
    /// </summary>
    private readonly AsyncProducerConsumerQueue<(Livetiming, LiveFisConnection)> _queue = new();
    private readonly Task _task;

    private LiveFisConnection _connection;

    public LiveFisSender(LiveFisConnection connection)
    {
        _keepaliveAction = DeferredAction.CreateSimple(PostKeepalive);
        _connection = connection;

        _task = Task.Run(RunAsync);
        // Queues a keepalive at once, and through Post also calls Defer on the keepalive action
        // for the first time.
        PostKeepalive();
    }

    public LiveFisMode Mode => _connection.Mode;

    public async Task StopAsync()
    {
        _keepaliveAction.TryDispose();

        _cancellation.Cancel();
        await _task.WaitSafelyAsync();
    }

    public void SetConnection(LiveFisConnection connection)
    {
        _connection.TryDispose();
        _connection = connection;
        PostKeepalive();
    }

    public void Post(Livetiming liveTiming)
    {
        _queue.Enqueue((liveTiming, _connection));
        _keepaliveAction.Defer(KeepaliveInterval);
    }

    public Task SendRawAsync(string xml)
        => _connection.SendRawAsync(xml);

    private void PostKeepalive() => Post(new Livetiming
    {
        keepalive = new Keepalive()
    });

    private async Task RunAsync()
    {
        while (!_cancellation.IsCancellationRequested)
            try
            {
                var (liveTiming, connection) = await _queue.DequeueAsync(_cancellation.Token);
                await connection.SendAsync(liveTiming);
            }
            catch (OperationCanceledException)
            {
                // Exit
            }
            catch (Exception ex)
            {
                // Ignore it...
                _ = ex;

                // A failed send drops that item for good, and the one-second pause keeps a broken
                // connection from turning the loop into a tight retry spin.
                await Task.Delay(1000);
            }
    }
}
