/*
 * Tests ControlMessageHandler framing, once over a real TCP server and client on loopback and once
 * over a fake client fed by hand. The first test checks messages in both directions; the second
 * checks framing when only an end character is given.
 */
using System.Collections.Concurrent;
using System.Net;
using SelreLin.Net.Communication;

namespace SelreLin.Tests.Net;

public class CommunicationTests
{
    [Fact]
    public async Task TcpServerAndClient_ExchangeFramedMessages()
    {
        var port = LoopbackHttp.FreeTcpPort();
        var server = new TcpServerClient(port, IPAddress.Loopback);
        var client = new TcpClientWrapper("127.0.0.1", port, false);
        var atServer = new ConcurrentQueue<string>();
        var atClient = new ConcurrentQueue<string>();
        new ControlMessageHandler(server, '\u0004', '\u0001').Received += (_, e) => atServer.Enqueue(e.Data);
        new ControlMessageHandler(client).Received += (_, e) => atClient.Enqueue(e.Data);
        server.Start();
        client.Start();
        try
        {
            // Retries until the client has connected; until then TrySend gives null.
            await LoopbackHttp.WaitFor(() => TrySend(client, "noise\u0001ICC\u0002 1 95.3"));
            client.Send("\u0004");
            Assert.Equal("ICC\u0002 1 95.3", await LoopbackHttp.WaitFor(() => atServer.TryPeek(out var m) ? m : null));

            server.Send("\u0002I 0953\r\n\u0003\u0002A12.5\u0003");
            await LoopbackHttp.WaitFor(() => atClient.Count == 2 ? "" : null);
            Assert.Equal(["I 0953", "A12.5"], atClient);
        }
        finally
        {
            client.Stop();
            server.Stop();
        }
    }

    [Fact]
    public void EndCharacterOnly_DropsOtherControlCharacters()
    {
        var client = new FakeClient();
        var messages = new List<string>();
        // With only \r as end character, \n is dropped and a message may span feeds. "A01000042"
        // and "012:34.567" join into one message, and the final \r with nothing before it yields
        // no message.
        new ControlMessageHandler(client, '\r').Received += (_, e) => messages.Add(e.Data);

        client.Feed("+\r\nA01000042");
        client.Feed("012:34.567\r\n\r");

        Assert.Equal(["+", "A01000042012:34.567"], messages);
    }

    /// <summary>
    /// Turns the InvalidOperationException that Send throws before connecting into null, so the
    /// wait keeps retrying.
    /// </summary>
    private static string? TrySend(IClient client, string data)
    {
        try
        {
            client.Send(data);
            return data;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
