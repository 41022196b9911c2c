/*
 * Debounces an action on a thread-pool timer. Each Defer restarts a one-shot countdown, so the
 * action runs once, on a timer thread, after the last delay. Exceptions from the action are
 * logged.
 */
using Serilog;

namespace SelreLin.Lib;

/// <summary>Runs an action once after the last <see cref="Defer(int)"/> delay has passed.</summary>
public sealed class DeferredAction : IDisposable
{
    private readonly Action _action;
    private readonly Timer _timer;

    private DeferredAction(Action action)
    {
        _action = action;
        // A timer created without a due time stays off until the first Defer.
        _timer = new Timer(_ => Run());
    }

    public static DeferredAction CreateSimple(Action action) => new(action);

    /// <summary>
    /// An infinite period makes the timer fire only once for each Defer.
    /// </summary>
    public void Defer(int milliseconds) => _timer.Change(milliseconds, Timeout.Infinite);

    public void Defer(TimeSpan delay) => _timer.Change(delay, Timeout.InfiniteTimeSpan);

    private void Run()
    {
        try
        {
            _action();
        }
        catch (Exception e)
        {
            Log.Error(e, "Deferred action");
        }
    }

    public void Dispose() => _timer.Dispose();
}
