/*
 * Tests LiveFisConnection against FisLiveStandIn. Connecting sends one keepalive carrying the
 * codex, the password and a five-digit sequence. A send answered with an error throws
 * LiveFisException with the server's text.
 */
using SelreLin.App.ImportExport.FIS.Live;

namespace SelreLin.Tests.App.Outputs;

public class LiveFisConnectionTests
{
    /// <summary>
    /// The server listens on PortJp, the port the Jumping mode connects to in both tests.
    /// </summary>
    private static LiveFisSettings Settings(int port) => new() { Host = "127.0.0.1", PortJp = port, PortCc = 1, Codex = 3456, Password = "secret" };

    [Fact]
    public async Task Connect_SendsKeepaliveWithCodexPasswordAndSequence_AndTakesTheAnswer()
    {
        using var server = new FisLiveStandIn();
        using var connection = new LiveFisConnection(Settings(server.Port), LiveFisMode.Jumping);

        await connection.ConnectAsync();

        var message = Assert.Single(server.Messages);
        Assert.Contains("codex=\"3456\"", message);
        Assert.Contains("passwd=\"secret\"", message);
        // The sequence is expected as exactly five digits.
        Assert.Matches("sequence=\"\\d{5}\"", message);
        Assert.Contains("<keepalive />", message);
    }

    [Fact]
    public async Task Send_ServerError_RaisesLiveFisException()
    {
        using var server = new FisLiveStandIn { Error = "Wrong password" };
        using var connection = new LiveFisConnection(Settings(server.Port), LiveFisMode.Jumping);

        // The clear command is sent without a prior ConnectAsync call.
        var error = await Assert.ThrowsAsync<LiveFisException>(() => connection.SendAsync(new Livetiming { command = new Command { clear = new Empty() } }));

        Assert.Equal("Wrong password", error.Message);
        // The command still reaches the server once before the error comes back.
        Assert.Contains("<clear />", Assert.Single(server.Messages));
    }
}
