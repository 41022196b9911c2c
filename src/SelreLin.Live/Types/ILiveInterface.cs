/*
 * Connection to the live service: it connects, starts, sends full data, deltas and start-light
 * messages, and reports reconnect and resend requests.
 */
using System.Diagnostics.CodeAnalysis;

namespace SelreLin.Live.Types;

public interface ILiveInterface
{
    event EventHandler? OnReconnect;
    event EventHandler? OnResend;

    Task ConnectAsync(string token);
    Task DisconnectAsync();
    Task StartAsync();

    Task FinishAsync();
    Task SendDeltaAsync(string delta, string hash);
    Task UpdateDataAsync(string data);

    Task SendStartLightsAsync(StartLights.Message msg);
}
