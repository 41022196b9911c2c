/*
 * A background loop started in the constructor. Each pass waits on an auto-reset event until Set
 * is called, the interval passes, or disposal starts, then awaits the handler. Handler exceptions
 * are logged and the loop goes on. Several Set calls made while the handler runs lead to only one
 * more run, since the event keeps a single signal.
 */
using Nito.AsyncEx;
using Serilog;

namespace SelreLin.Lib;

/// <summary>Runs a handler in the background after every interval (if not zero) or <see cref="Set"/>, until disposed.</summary>
public sealed class CancelableRunner : IAsyncDisposable
{
    private readonly Func<Task> _handler;
    private readonly TimeSpan _interval;
    private readonly AsyncAutoResetEvent _waitHandle;
    private readonly CancellationTokenSource _cancellation = new();
    private readonly Task _task;

    public CancelableRunner(Func<Task> handler, TimeSpan interval, AsyncAutoResetEvent? waitHandle = null)
    {
        _handler = handler;
        _interval = interval;
        // An event passed in may be shared, so other code can wake the loop.
        _waitHandle = waitHandle ?? new AsyncAutoResetEvent();
        _task = Task.Run(RunAsync);
    }

    public CancelableRunner(Action handler, TimeSpan interval, AsyncAutoResetEvent? waitHandle = null)
        : this(() => { handler(); return Task.CompletedTask; }, interval, waitHandle)
    {
    }

    public void Set() => _waitHandle.Set();

    private async Task RunAsync()
    {
        var ct = _cancellation.Token;
        while (!ct.IsCancellationRequested)
        {
            using (var wait = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // With a zero interval the loop waits only for Set. With 5 s it runs at the latest
                // 5 s after the previous run ended.
                if (_interval > TimeSpan.Zero) wait.CancelAfter(_interval);
                // A timeout, which leaves the outer token uncancelled, falls through to the
                // handler; disposal ends the loop.
                try { await _waitHandle.WaitAsync(wait.Token); }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested) { }
                catch (OperationCanceledException) { return; }
            }

            try
            {
                await _handler();
            }
            catch (Exception e)
            {
                // Exceptions raised after disposal began are not logged.
                if (!ct.IsCancellationRequested) Log.Warning(e, "Runner handler");
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        _cancellation.Cancel();
        // WaitSafelyAsync waits for the loop without rethrowing its exception.
        await _task.WaitSafelyAsync();
        // Disposed only after the loop has ended, because the loop reads its token.
        _cancellation.Dispose();
    }
}
