/*
 * Gives one OBS connection per configuration: ConnectAsync opens the socket and reads the scene
 * list, and if either step throws, the half-built client is disposed before the error is rethrown.
 * Each trigger runs its scene sequence under its own cancellation source. A new trigger or
 * disposal cancels the sequence already running.
 */
using SelreLin.OBS;

namespace SelreLin.App.Net;

/// <summary>Switches the OBS scenes through a jump: jump, flight, outrun, replay and back to the start scene, as ObsConfig sets them.</summary>
public sealed class ObsClient : IAsyncDisposable
{
    private readonly ObsWebSocket _socket = new();
    /// <summary>
    /// Source of the sequence currently running; replaced on each trigger so only the latest
    /// sequence can be cancelled.
    /// </summary>
    private CancellationTokenSource? _sequence;

    private ObsClient(ObsConfig config)
    {
        Config = config;
    }

    public ObsConfig Config { get; }
    public string[]? Scenes { get; private set; }

    public static async Task<ObsClient> ConnectAsync(ObsConfig config)
    {
        var client = new ObsClient(config);
        try
        {
            await client._socket.ConnectAsync(new Uri(config.URL), config.Password);
            client.Scenes = await client._socket.GetScenesAsync();
            return client;
        }
        catch
        {
            await client.DisposeAsync();
            throw;
        }
    }

    public async Task JumpTriggerAsync()
    {
        // A second trigger aborts the previous sequence. The catch below swallows that sequence's
        // cancellation only, so other errors still propagate.
        _sequence?.Cancel();
        var sequence = _sequence = new CancellationTokenSource();
        var c = Config;
        try
        {
            // Each delay counts from the previous step. For example, with JumpDelay 0.5 and
            // FlightDelay 1, the flight scene comes about 1.5 s after the trigger.
            if (c.EnableJumpTrigger)
                await SwitchAsync(c.JumpDelay, c.JumpScene, sequence.Token);
            if (c.EnableFlight)
            {
                await SwitchAsync(c.FlightDelay, c.FlightScene, sequence.Token);
                await DelayAsync(c.FlightTime, sequence.Token);
            }
            if (c.EnableAutoOutrun)
                await SwitchAsync(c.OutrunDelay, c.OutrunScene, sequence.Token);
            // Replay needs both flags; after ReplayTime has passed, the start scene is shown
            // again.
            if (c.EnableReplay && c.EnableAutoReplay)
            {
                await SwitchAsync(c.ReplayDelay, c.ReplayScene, sequence.Token);
                await SwitchAsync(c.ReplayTime, c.StartScene, sequence.Token);
            }
        }
        catch (OperationCanceledException) when (sequence.IsCancellationRequested)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        _sequence?.Cancel();
        await _socket.DisposeAsync();
    }

    private async Task SwitchAsync(decimal delay, string? scene, CancellationToken token)
    {
        await DelayAsync(delay, token);
        // A null or empty scene still costs its delay but switches nothing.
        if (!string.IsNullOrEmpty(scene))
            await _socket.SetSceneAsync(scene);
    }

    /// <summary>
    /// Zero or negative delays complete at once instead of reaching Task.Delay.
    /// </summary>
    private static Task DelayAsync(decimal seconds, CancellationToken token) =>
        seconds > 0 ? Task.Delay(TimeSpan.FromSeconds((double)seconds), token) : Task.CompletedTask;
}
