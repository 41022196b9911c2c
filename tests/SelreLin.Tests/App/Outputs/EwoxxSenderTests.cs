/*
 * Checks that a sender speaking one JSON line per request over TCP matches each reply to its
 * request by message id. The successful send completes, the refused one throws ApiException, and
 * each resolver's Resolved event carries its error text. A loopback listener plays the server and
 * records each request's EXM object so the test can also check the fields sent on the wire.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using SelreLin.App.ImportExport.Ewoxx;
using SelreLin.Servers.Types;

namespace SelreLin.Tests.App.Outputs;

public class EwoxxSenderTests
{
    [Fact]
    public async Task Send_ResolvesEachRequestByItsResponse()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The 20-second token bounds the fake server's accept and reads, so a sender that never
        // connects or writes cannot leave the background task blocked.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var received = new List<JsonNode>();
        _ = Task.Run(async () =>
        {
            // loopback stand-in for Ewoxx: answers each request line by its MessageID, refusing heat "x"
            using var client = await listener.AcceptTcpClientAsync(stop.Token);
            using var reader = new StreamReader(client.GetStream());
            await using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            // The loop ends when ReadLineAsync returns null at end of stream.
            while (await reader.ReadLineAsync(stop.Token) is { } line)
            {
                var exm = JsonNode.Parse(line)!["EXM"]!;
                received.Add(exm);
                // Only heat "x" is refused, and the reply echoes the request's MessageId under the
                // key MessageID.
                var ok = (string?)exm["Heat"] != "x";
                await writer.WriteLineAsync(new JsonObject { ["EXM"] = new JsonObject { ["IsOk"] = ok, ["ErrorDescription"] = ok ? null : "Unknown heat", ["MessageID"] = (string?)exm["MessageId"] } }.ToJsonString());
            }
        });
        var sender = new EwoxxSender(new EwoxxConfig { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
        try
        {
            var good = new ExmResolver(new ExmMessage { MessageType = ExmMessageType.Fetch_startlist, CompetitionCode = "C1", MessageId = "m1", Heat = "r1" });
            var bad = new ExmResolver(new ExmMessage { MessageType = ExmMessageType.Fetch_startlist, CompetitionCode = "C1", MessageId = "m2", Heat = "x" });
            // There is one completion source per resolver so both errors can be awaited together;
            // SetResult throws if a resolver raises Resolved a second time.
            TaskCompletionSource<string?>[] resolved = [new(), new()];
            good.Resolved += (_, e) => resolved[0].SetResult(e.Error);
            bad.Resolved += (_, e) => resolved[1].SetResult(e.Error);

            Assert.True((await sender.SendAsync(good)).IsOk);
            await Assert.ThrowsAsync<ApiException>(() => sender.SendAsync(bad));
            // the response task completes before Resolved is raised, on the sender's reading thread
            var errors = await Task.WhenAll(resolved.Select(r => r.Task)).WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal([null, "Unknown heat"], errors);
            Assert.True(sender.Connected);
            // The message was built with Fetch_startlist but goes out on the wire as REQ_SL, so
            // the sender maps the type before writing.
            Assert.Equal((int)ExmMessageType.REQ_SL, (int?)received[0]["MessageType"]);
            Assert.Equal("C1", (string?)received[0]["CompetitionCode"]);
        }
        finally
        {
            // The sender and listener are stopped even when an assertion fails.
            await sender.StopAsync();
            listener.Stop();
        }
    }
}
