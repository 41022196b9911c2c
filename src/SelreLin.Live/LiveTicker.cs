/*
 * Connects a live interface and keeps it supplied with data and start-light messages. CreateAsync
 * connects, starts the interface, builds the ticker and sends the current snapshot; if that send
 * fails, it stops the ticker before rethrowing. After that, data changes reach HandleDataAsync
 * through a LiveDataHandler. Start-light messages from startup, reconnects and broadcasts go into
 * one queue, which RunAsync drains and sends in order. StopAsync cancels the shared token,
 * detaches the handlers, disposes the data handler, disconnects, and then waits for the loop.
 */
using SelreLin.Live.Types;
using SelreLin.Lib;
using SelreLin.Servers;
using Nito.AsyncEx;
using Serilog;
using StartLights = SelreLin.Live.Types.StartLights;

namespace SelreLin.Live;

public class LiveTicker : ServerBase
{
    public static async Task<LiveTicker> CreateAsync(ILiveInterface liveInterface, ILiveDataProvider dataProvider, IStartLightsManager startLightsManager, string token)
    {
        // A null or empty token is rejected before any connection attempt.
        if (string.IsNullOrEmpty(token))
        {
            throw new ArgumentException(nameof(token));
        }

        await liveInterface.ConnectAsync(token);
        await liveInterface.StartAsync();

        var server = new LiveTicker(liveInterface, dataProvider, startLightsManager);
        try
        {
            await server.SendLastDataAsync();
        }
        catch
        {
            // Stopping here also cancels the loop and removes the subscriptions set up in the
            // constructor.
            await server.StopAsync();
            throw;
        }
        return server;
    }

    private readonly CancellationTokenSource _cancellation = new();
    /// <summary>
    /// Only RunAsync sends start-light messages, so they go out one at a time in the order they
    /// were queued.
    /// </summary>
    private readonly AsyncProducerConsumerQueue<StartLights.Message> _slMessageQueue = new();

    private LiveTicker(ILiveInterface liveInterface, ILiveDataProvider dataProvider, IStartLightsManager startLightsManager)
    {
        _liveInterface = liveInterface;
        _startLightsManager = startLightsManager;

        _dataHandler = new LiveDataHandler(HandleDataAsync, dataProvider);
        liveInterface.OnReconnect += LiveInterface_OnReconnect;
        liveInterface.OnResend += LiveInterface_OnResend;
        startLightsManager.Broadcast += StartLightsManager_Broadcast;

        if (startLightsManager.Enabled)
        {
            // The full start-light state is queued before the loop starts, so it is the first
            // message sent.
            _slMessageQueue.Enqueue(_startLightsManager.CreateAllMessage());
        }
        _task = Task.Run(RunAsync, _cancellation.Token);
    }

    public override async Task StopAsync()
    {
        // Cancelling first ends DequeueAsync in the loop and makes pending EnqueueAsync calls in
        // the handlers give up.
        _cancellation.Cancel();
        _liveInterface.OnReconnect -= LiveInterface_OnReconnect;
        _liveInterface.OnResend -= LiveInterface_OnResend;
        _startLightsManager.Broadcast -= StartLightsManager_Broadcast;
        await _dataHandler.DisposeAsync();
        await _liveInterface.DisconnectAsync();
        await _task.WaitSafelyAsync();
    }

    public Task FinishAsync()
    {
        return _liveInterface.FinishAsync();
    }

    /// <summary>
    /// A null or empty Delta sends the full Data. For example, Delta "" sends
    /// UpdateDataAsync(Data). Any other Delta sends SendDeltaAsync(Delta, Hash), with a null Hash
    /// passed as "".
    /// </summary>
    private Task HandleDataAsync(LiveDataChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Delta))
        {
            return _liveInterface.UpdateDataAsync(e.Data ?? "");
        }

        return _liveInterface.SendDeltaAsync(e.Delta ?? "", e.Hash ?? "");
    }

    /// <summary>
    /// Always sends the full data, never a delta. It is used for the first send and for resend
    /// requests.
    /// </summary>
    private Task SendLastDataAsync()
    {
        var data = _dataHandler.GetLastData();
        if (data is null)
        {
            return Task.CompletedTask;
        }

        return _liveInterface.UpdateDataAsync(data.Data ?? "");
    }

    /// <summary>
    /// These async void handlers catch and log everything, because nothing awaits them.
    /// </summary>
    private async void LiveInterface_OnReconnect(object? sender, EventArgs e)
    {
        try
        {
            if (_startLightsManager.Enabled)
            {
                // After a reconnect, the full start-light state is queued one second later, and
                // only when start lights are enabled.
                await Task.Delay(1000);
                await _slMessageQueue.EnqueueAsync(_startLightsManager.CreateAllMessage(), _cancellation.Token);
            }
        }
        catch (Exception ex)
        {
            Log.Verbose(ex, "Live reconnect start lights");
        }
    }

    private async void LiveInterface_OnResend(object? sender, EventArgs e)
    {
        try
        {
            await SendLastDataAsync();
        }
        catch (Exception ex)
        {
            Log.Verbose(ex, "Resend live data");
        }
    }

    private async void StartLightsManager_Broadcast(object? sender, StartLights.MessageEventArgs e)
    {
        try
        {
            await _slMessageQueue.EnqueueAsync(e.Message, _cancellation.Token);
        }
        catch (Exception ex)
        {
            Log.Verbose(ex, "Broadcast live start lights");
        }
    }

    /// <summary>
    /// A cancellation exception is swallowed and the loop condition ends the loop. Any other send
    /// error is logged, that message is dropped, and the loop goes on.
    /// </summary>
    private async Task RunAsync()
    {
        while (!_cancellation.IsCancellationRequested)
        {
            try
            {
                var message = await _slMessageQueue.DequeueAsync(_cancellation.Token);
                await _liveInterface.SendStartLightsAsync(message);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Send live start lights message");
            }
        }
    }

    private readonly ILiveInterface _liveInterface;
    private readonly IStartLightsManager _startLightsManager;
    private readonly LiveDataHandler _dataHandler;
    private readonly Task _task;
}
