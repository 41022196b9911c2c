using Newtonsoft.Json;

using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Servers.Types;
using System.Globalization;

namespace SelreLin.Servers;

public class WindClient : ReceiverServer, IWindClient
{
    private const int PollInterval = 1000;

    private readonly int _timeout;
    private TimeSync? _timeSync;

    private HttpClient? _client;
    private string? _password;

    public event EventHandler<WindStatusEventArgs>? ReceivedStatus;

    public WindClient(int timeout) : base(null)
    {
        _timeout  = timeout;
        _password = null;
    }

    public bool IsConnected => Running;

    public static async Task<WindClient> CreateAsync(string address, string password, CancellationToken ct)
    {
        var client = new WindClient(3000);
        try
        {
            await client.StartAsync(address, password).WaitAsync(ct);
            return client;
        }
        catch (Exception e) when (e is not AuthFailedException)
        {
            throw new ConnectionFailedException("Could not connect to wind server", e);
        }
    }

    public async Task StartAsync(string address, string password)
    {
        if (Running)
        {
            return;
        }

        _timeSync = new TimeSync();
        _password = password;

        _client = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() })
        {
            BaseAddress = new Uri(SelreLin.Lib.Net.GetHttpAddress(address)),
            Timeout = TimeSpan.FromMilliseconds(_timeout),
        };

        await Login();
        await SyncTimeAsync();

        OnStarted();
        new Task(Run, TaskCreationOptions.LongRunning).Start();
    }

    public override void Stop()
    {
        if (!Running)
        {
            return;
        }

        _client?.Dispose();
        _client = null;
        _timeSync = null;

        OnStopped();
    }

    public long? ConvertToTimestamp(DateTime? time)
    {
        return _timeSync?.ConvertToTimestamp(time);
    }

    public async Task SyncTimeAsync()
    {
        _timeSync!.BeginSync();
        if (long.TryParse(await _client!.GetStringAsync("/api/time"), out long serverTime))
        {
            if (serverTime <= 0)
            {
                return;
            }

            _timeSync.EndSync(serverTime);

            Console.WriteLine(_timeSync.TimeOffset);
        }
    }

    public async Task<WindDataEventArgs> CreateResultAsync(int cid, int kpoint, int hillSize, long? time1, long? time2, decimal? distance, string? round, string? bib)
    {
        if (!time1.HasValue && !time2.HasValue)
        {
            throw new ArgumentException("No time was specified");
        }
        if (!distance.HasValue)
        {
            throw new ArgumentException("Distance was not specified");
        }
        if (round.IsNullOrEmpty())
        {
            throw new ArgumentException("Round was not specified");
        }
        if (bib.IsNullOrEmpty())
        {
            throw new ArgumentException("Bib was not specified");
        }

        var body = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "password", _password ?? string.Empty },
            { "cid", cid.ToString() },
            { "kpoint", kpoint.ToString(CultureInfo.InvariantCulture) },
            { "hillsize", hillSize.ToString(CultureInfo.InvariantCulture) },
            { "time1", time1.ToString()! },
            { "time2", time2.ToString()! },
            { "distance", distance.Value.ToString(CultureInfo.InvariantCulture) },
            { "round", round! },
            { "bib", bib! },
        });

        using var response = await _client!.PostAsync("/api/create-result", body);
        return await HandleResultResponse(response, round!, bib!);
    }

    public async Task<WindDataEventArgs> GetResultAsync(int cid, string round, string bib)
    {
        if (round.IsNullOrEmpty())
        {
            throw new ArgumentException("Round was not specified");
        }
        if (bib.IsNullOrEmpty())
        {
            throw new ArgumentException("Bib was not specified");
        }

        var body = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "cid", cid.ToString() },
            { "password", _password ?? string.Empty },
            { "round", round },
            { "bib", bib },
        });

        using var response = await _client!.PostAsync("/api/get-result", body);
        return await HandleResultResponse(response, round, bib);
    }

    public async Task<WindStatus?> StartAsync(bool abort, int cid, string? round, string? bib)
    {
        var body = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "password", _password ?? string.Empty },
            { "cid", cid.ToString() },
            { "abort", abort ? "true" : "false" },
            { "round", round ?? string.Empty },
            { "bib", bib ?? string.Empty },
        });
        using var response = await _client!.PostAsync("/api/start", body);
        await CheckResponse(response);
        return JsonConvert.DeserializeObject<WindStatus>(await response.Content.ReadAsStringAsync());
    }

    public async Task GetResultsAsync()
    {
        Console.WriteLine(await _client!.GetStringAsync("/api/get-results"));
    }

    public async Task UpdateWindSpeedAsync(decimal speed)
    {
        var body = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "speed", speed.ToString(CultureInfo.InvariantCulture) },
        });
        using (await _client!.PostAsync("/api/set-speed", body)) { }
    }

    private async Task Login()
    {
        var body = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "password", _password ?? string.Empty },
        });
        using var response = await _client!.PostAsync("/api/login", body);
        await CheckResponse(response);
    }

    private async Task<WindDataEventArgs> HandleResultResponse(HttpResponseMessage response, string round, string bib)
    {
        await CheckResponse(response);

        var obj = JsonConvert.DeserializeObject<WindResult>(await response.Content.ReadAsStringAsync())
            ?? throw new Exception("Result not found");

        return new WindDataEventArgs(obj.Tws, obj.Distance, obj.Time1, obj.Time2, round, bib);
    }

    private async Task CheckResponse(HttpResponseMessage response)
    {
        var message = await response.Content.ReadAsStringAsync();
        switch (response.StatusCode)
        {
            case System.Net.HttpStatusCode.OK:
                return;
            case System.Net.HttpStatusCode.Unauthorized:
                throw new AuthFailedException(message);
            case System.Net.HttpStatusCode.BadRequest:
            case System.Net.HttpStatusCode.InternalServerError:
                throw new ApiException(message);
            default:
                throw new Exception(message);
        }
    }

    private async Task<WindStatus> GetStatusAsync()
    {
        var str = await _client!.GetStringAsync("/api/get-status?wind=true&hill=true");
        return JsonConvert.DeserializeObject<WindStatus>(str)!;
    }

    private void Run()
    {
        while (Running)
        {
            try
            {
                var status = GetStatusAsync().Result;
                ReceivedStatus?.Invoke(this, new WindStatusEventArgs(status));
            }
            catch
            {
                ReceivedStatus?.Invoke(this, new WindStatusEventArgs(null));
            }
            Thread.Sleep(PollInterval);
        }
    }
}

#if LEGACY_WIND_TYPES // older copies of the wind types; Types/Wind.cs is built instead
public class WindStatus
{
    public decimal Tws { get; set; }
    public WindHill? Hill { get; set; }
    public WindValue[]? Wind { get; set; }
}

public class WindHill
{
    public string? Direction { get; set; }
    public decimal? KPoint { get; set; }
}

public class WindValue
{
    public bool Error { get; set; }
    public bool Alarm { get; set; }
    public decimal X { get; set; }
    public decimal Y { get; set; }
    public decimal Z { get; set; }
    public decimal Tws { get; set; }
}

public class WindResult
{
    public string? Round { get; set; }
    public string? Bib { get; set; }
    public decimal Tws { get; set; }
    public decimal? Distance { get; set; }
    public long? Time1 { get; set; }
    public long? Time2 { get; set; }
}
#endif
