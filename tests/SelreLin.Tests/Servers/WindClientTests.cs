using System.Collections.Concurrent;
using System.Net;
using System.Text;
using SelreLin.Servers;
using SelreLin.Servers.Types;

namespace SelreLin.Tests.Servers;

public sealed class WindClientTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, string> _forms = new();
    private readonly string _address;

    public WindClientTests()
    {
        var port = TestHandler.FreePort();
        _address = $"127.0.0.1:{port}";
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        Task.Run(ServeAsync);
    }

    // A loopback stand-in for the wind system's HTTP API.
    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }

            var path = context.Request.Url!.AbsolutePath;
            var form = new StreamReader(context.Request.InputStream).ReadToEnd();
            _forms[path] = form;
            var (code, body) = path switch
            {
                "/api/login" => form == "password=pw" ? (200, "") : (401, "bad password"),
                "/api/time" => (200, "1000"),
                "/api/get-status" => (200, """{"Tws":1.2,"Alarm":false,"Hill":{"Mode":1,"HillSize":140}}"""),
                "/api/create-result" => (200, """{"Round":"1","Bib":"12","Tws":-0.4,"Distance":131.5,"Time1":5,"Time2":9}"""),
                "/api/get-result" => (200, """{"Round":"1","Bib":"12","Tws":-0.4,"Distance":131.5,"Time1":5,"Time2":0}"""),
                _ => (404, "")
            };
            context.Response.StatusCode = code;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        }
    }

    [Fact]
    public async Task LoginCreateAndGetResult()
    {
        var client = await WindClient.CreateAsync(_address, "pw", CancellationToken.None);
        try
        {
            var status = new TaskCompletionSource<WindStatus>();
            client.ReceivedStatus += (_, e) => status.TrySetResult(e.Status);
            Assert.True(client.IsConnected);

            var created = await client.CreateResultAsync(4, 125, 140, 5, 9, 131.5m, "1", "12");
            Assert.Equal(-0.4m, created.Wind);
            Assert.Equal(9, created.Time2);
            Assert.Contains("kpoint=125", _forms["/api/create-result"]);
            Assert.Contains("hillsize=140", _forms["/api/create-result"]);
            Assert.Contains("distance=131.5", _forms["/api/create-result"]);

            var fetched = await client.GetResultAsync(4, "1", "12");
            Assert.Equal("12", fetched.Bib);
            Assert.Null(fetched.Time2);

            var s = await status.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(WindHillMode.HillSize, s.Hill?.Mode);
        }
        finally
        {
            await client.StopAsync();
        }
        Assert.False(client.IsConnected);
    }

    [Fact]
    public async Task WrongPassword_FailsAuth()
    {
        await Assert.ThrowsAsync<AuthFailedException>(() => WindClient.CreateAsync(_address, "nope", CancellationToken.None));
    }

    [Fact]
    public async Task UnreachableSystem_FailsConnection()
    {
        await Assert.ThrowsAsync<ConnectionFailedException>(() => WindClient.CreateAsync($"127.0.0.1:{TestHandler.FreePort()}", "pw", CancellationToken.None));
    }

    [Fact]
    public async Task CreateResult_NeedsATime()
    {
        var client = new WindClient(1000);
        await Assert.ThrowsAsync<ArgumentException>(() => client.CreateResultAsync(4, 125, 140, null, null, 131.5m, "1", "12"));
    }

    public void Dispose() => _listener.Close();
}
