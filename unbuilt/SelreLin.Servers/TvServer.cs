/*
 * Serves JSON data from a data provider over HTTP and sends batched name/value updates as UDP
 * datagrams. Start opens an HttpListener for the port and a UdpClient for the parsed address, then
 * starts a long-running loop that answers each request by its path. SendValue stores values in a
 * dictionary shared under a lock and schedules Flush through a deferred action; Flush formats
 * every pending entry into one message, clears the dictionary and sends the message. Stop closes
 * both sockets, disposes the deferred action and waits for the loop task.
 */
using Newtonsoft.Json;
using Serilog;

using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

using SelreLin.Lib;
using SelreLin.Lib.Extensions;

using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public class TvServer : ServerBase
{
    /// <summary>
    /// Used both as the defer delay passed to the deferred action and as the sleep in milliseconds
    /// after a failed loop pass.
    /// </summary>
    private const int SendDelay = 100;

    /// <summary>
    /// Guards _deferredValues, which SendValue writes and SendDictionary reads and clears from
    /// another thread.
    /// </summary>
    private readonly object _lockObject = new();

    private Task? _runTask;
    private ITvDataProvider? _dataProvider;
    private HttpListener? _server;
    private UdpClient? _client;

    private DeferredAction? _deferredAction;
    private Dictionary<string, string>? _deferredValues;

    public int Port { get; private set; }

    public TvServer()
    {
        // ServicePointManager is static, so this limit applies to the whole process, not just this
        // server.
        ServicePointManager.DefaultConnectionLimit = 10000;
    }

    public void Start(ITvDataProvider dataProvider, ushort port, string address)
    {
        if (Running)
        {
            return;
        }

        _dataProvider   = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        Port            = port;
        _deferredAction = DeferredAction.CreateSimple(async () => await Flush());
        lock (_lockObject)
        {
            _deferredValues = new Dictionary<string, string>();
        }
        try
        {
            _server = new HttpListener();
            _server.Prefixes.Add("http://*:" + port + "/");
            _server.Start();

            // The value 4042 is passed along with the address; if parsing fails, no UDP client
            // exists and the start is aborted by the throw below.
            if (SelreLin.Lib.Net.ParseHostPort(address, 4042, out var ipAddress, out var udpPort))
            {
                _client = new UdpClient(ipAddress, udpPort);
            }
            else
            {
                throw new ArgumentException("Invalid UDP address", nameof(address));
            }

            Running  = true;
            _runTask = new Task(Run, TaskCreationOptions.LongRunning);
            _runTask.Start();

            OnStarted();
        }
        catch
        {
            // Running is forced to true so that Stop does not return early and instead releases
            // whatever was already created before the exception is rethrown.
            Running = true;
            Stop();
            throw;
        }
    }

    public override void Stop()
    {
        if (!Running)
        {
            return;
        }

        // Stopping the listener makes the blocking GetContext call in Run throw, which lets the
        // loop leave its wait and check Running again.
        try
        {
            _server?.Stop();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Stop tv http server");
        }

        try
        {
            _client?.Close();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Stop tv udp client");
        }

        _dataProvider = null;
        _deferredAction?.Dispose();
        _deferredAction = null;
        OnStopped();

        if (_runTask != null)
        {
            _runTask.Wait();
            _runTask = null;
        }
    }

    public void SendValue(string name, string value)
    {
        // Only "Tobeat" may carry an empty value; since the nullable overload sends "" for null,
        // SendValue("X", (decimal?)null, 2) throws here.
        if (value.IsNullOrEmpty() && name != "Tobeat")
        {
            throw new ArgumentException(nameof(value));
        }

        if (name == "Judges")
        {
            // Flush is not awaited, but the lock and Clear in SendDictionary run before its first
            // await, so the values already pending are taken before the new one is stored.
            Flush();
        }

        lock (_lockObject)
        {
            // A later value for the same name replaces the pending one, so each flush sends only
            // the latest value per name.
            _deferredValues![name] = value ?? string.Empty;
        }

        _deferredAction!.Defer(SendDelay);
    }

    public void SendValue(string name, decimal value, int decimals)
    {
        SendValue(name, FormatDecimal(value, decimals));
    }

    public void SendValue(string name, decimal? value, int decimals)
    {
        if (!value.HasValue)
        {
            SendValue(name, "");
            return;
        }

        SendValue(name, FormatDecimal(value.Value, decimals));
    }

    private string? FormatDecimal(decimal? number, int decimals)
    {
        if (!number.HasValue)
        {
            return null;
        }

        // "F" without a precision uses NumberDecimalDigits, and a fresh NumberFormatInfo uses "."
        // as separator; for example 3.14159 with 2 decimals gives "3.14".
        var formatInfo = new NumberFormatInfo
        {
            NumberDecimalDigits = decimals,
        };

        return string.Format(formatInfo, "{0:F}", number);
    }

    private async Task Flush()
    {
        try
        {
            await SendDictionary(_deferredValues!);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Flush TV messages");
        }
    }

    private async Task SendDictionary(Dictionary<string, string> values)
    {
        if (values == null)
        {
            throw new ArgumentNullException(nameof(values));
        }

        var message = string.Empty;

        lock (_lockObject)
        {
            // Formatting and clearing share one lock, so a value added meanwhile is either in this
            // message or stays for the next flush.
            message = FormatMessages(values);
            values.Clear();
        }

        if (!string.IsNullOrEmpty(message))
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            await _client!.SendAsync(bytes, bytes.Length);
        }
    }

    private string FormatMessages(Dictionary<string, string> values)
    {
        var result = new StringBuilder();

        foreach (var entry in values)
        {
            // Each entry becomes its own fragment, for example ("Wind", "1.2") gives
            // <Ehopp>{"Scroll":[{"Wind":"1.2"}]}</Ehopp> followed by a newline, and all fragments
            // go out in one datagram.
            var data = new Dictionary<string, Dictionary<string, string>[]>
            {
                { "Scroll", new[] { new Dictionary<string, string> { { entry.Key, entry.Value } } } }
            };

            var json = JsonConvert.SerializeObject(data);
            result.Append($"<Ehopp>{json}</Ehopp>\n");
        }

        return result.ToString();
    }

    private void Run()
    {
        while (Running)
        {
            try
            {
                // Requests are handled one at a time on this thread.
                var context  = _server!.GetContext();
                var response = context.Response;

                try
                {
                    byte[] bytes;
                    try
                    {
                        bytes = GetResponse(context);
                        response.ContentLength64 = bytes.Length;
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception ex)
                    {
                        // The body stays empty after a failure, since the write is skipped.
                        response.StatusCode = 500;
                        Log.Error(ex, "Tv server");
                    }
                }
                finally
                {
                    try
                    {
                        // Closing the output stream completes the response; errors here are
                        // ignored so the loop continues.
                        response.OutputStream.Close();
                    }
                    catch
                    { }
                }
            }
            catch
            {
                // Ignore server errors to prevent shut down
                Thread.Sleep(SendDelay);
            }
        }
    }

    private byte[] GetResponse(HttpListenerContext context)
    {
        if (context.Request.Url == null)
        {
            throw new Exception("Missing url");
        }

        // The leading slash is dropped and the path lowercased, so "/GetWind" matches "getwind".
        var fileName = context.Request.Url.AbsolutePath[1..].ToLower();

        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.AddHeader("Cache-Control", "no-cache");

        var collection = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);

        var paramClassName = collection.Get("className");
        var paramGroup     = TryParseInt(collection.Get("group"));
        var paramStartAt   = TryParseInt(collection.Get("startAt"));
        var paramCount     = TryParseInt(collection.Get("count"));
        // "omgang" takes precedence; "round" is read only when "omgang" is missing or not an
        // integer.
        var paramRound     = TryParseInt(collection.Get("omgang")) ?? TryParseInt(collection.Get("round"));
        var paramBib       = TryParseInt(collection.Get("bib"));
        // True only when the trimmed value is exactly "1".
        var paramTeamOn    = collection.Get("teamOn")?.Trim() == "1";

        var text = fileName switch
        {
            "events"         => _dataProvider!.GetEvents(),
            "getwind"        => _dataProvider!.GetWind(),
            "getracelist"    => _dataProvider!.GetRacelist(),
            "getjudges"      => _dataProvider!.GetJudges(),
            "getjury"        => _dataProvider!.GetJury(),
            "getstartlist"   => _dataProvider!.GetStartlist(paramClassName, paramGroup, paramStartAt, paramCount, paramRound, paramBib, paramTeamOn),
            "getresultlist"  => _dataProvider!.GetResultlist(paramClassName, paramStartAt, paramCount, paramRound, paramBib, paramTeamOn),
            _ => HandleNotFound(context)
        };

        return GetBytes(text);
    }

    private int? TryParseInt(string? str)
    {
        // Missing or non-numeric values become null and are passed to the provider as such.
        return int.TryParse(str, out var number) ? number : null;
    }

    private string HandleNotFound(HttpListenerContext context)
    {
        // Overrides the JSON content type and status already set by GetResponse.
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.StatusCode = 404;
        return "Page not found";
    }

    private byte[] GetBytes(string? text)
    {
        // A null result from the provider yields an empty body with the default status 200.
        return text == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(text);
    }
}
