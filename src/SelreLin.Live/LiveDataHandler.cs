/*
 * Passes live data changes from a provider to a callback and then to this class's own DataChanged
 * event, doing the work on a background runner. The provider's DataChanged event only signals the
 * runner. Handler then reads the latest snapshot through GetLastData rather than using the event
 * arguments. The wait handle is created already set.
 */
using SelreLin.Live.Types;
using Serilog;

namespace SelreLin.Live;

public class LiveDataHandler : IAsyncDisposable
{
    private readonly Func<LiveDataChangedEventArgs, Task> _callback;
    private readonly ILiveDataProvider _dataProvider;
    private readonly Lib.CancelableRunner _runner;

    public LiveDataHandler(Func<LiveDataChangedEventArgs, Task> callback, ILiveDataProvider dataProvider)
    {
        _callback = callback;
        _dataProvider = dataProvider;
        // Unsubscribed in DisposeAsync before the runner is disposed.
        _dataProvider.DataChanged += DataProvider_DataChanged;
        var waitHandle = new Nito.AsyncEx.AsyncAutoResetEvent(true);
        _runner = new Lib.CancelableRunner(Handler, TimeSpan.Zero, waitHandle);
    }

    public async ValueTask DisposeAsync()
    {
        _dataProvider.DataChanged -= DataProvider_DataChanged;
        await _runner.DisposeAsync();
    }

    public event EventHandler<LiveDataChangedEventArgs>? DataChanged;

    public LiveDataChangedEventArgs? GetLastData()
    {
        return _dataProvider.GetLastData();
    }

    /// <summary>
    /// Sends whatever snapshot is current when it runs. If there is none yet, it does nothing. A
    /// callback failure is logged and does not stop DataChanged from being raised.
    /// </summary>
    private async Task Handler()
    {
        var data = GetLastData();
        if (data is null)
        {
            return;
        }

        try
        {
            if (_callback is not null)
            {
                await _callback(data);
            }
        }
        catch (Exception e)
        {
            Log.Warning(e, "Live data action");
        }

        try
        {
            DataChanged?.Invoke(this, data);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Live data changed");
        }
    }

    private void DataProvider_DataChanged(object? sender, LiveDataChangedEventArgs e)
    {
        _runner.Set();
    }
}
