/*
 * Start-lights source that broadcasts outgoing messages, builds full-state messages and answers
 * requests with an optional reply.
 */
namespace SelreLin.Live.Types;

public interface IStartLightsManager
{
    event EventHandler<StartLights.MessageEventArgs>? Broadcast;

    bool Enabled { get; }

    StartLights.Message CreateAllMessage(string? password = null);
    StartLights.Message? HandleMessage(StartLights.RequestMessage message);
}
