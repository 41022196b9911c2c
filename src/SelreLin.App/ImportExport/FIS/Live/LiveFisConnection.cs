/*
 * Keeps one TCP connection to the FIS live timing endpoint and sends Livetiming messages as
 * compact XML, waiting for the echo of each message's sequence number. SendAsync stamps codex,
 * password and sequence, serializes the message, writes it with one reconnect-and-retry, then
 * reads replies until a livetiming element carrying that sequence closes or an error element
 * arrives; an error becomes a LiveFisException. The client is created lazily, on the jumping or
 * cross-country port depending on mode, and replaced whenever it reports not connected. Dispose
 * cancels the shared token, after which new sends throw ObjectDisposedException.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Core.Data;
using SelreLin.Lib;
using Serilog;

namespace SelreLin.App.ImportExport.FIS.Live;

/// <summary>
/// https://gare.fis-ski.com/files/pdf/202/2021/DataTransferForStartlists_FIS_v04.pdf
/// </summary>
internal class LiveFisConnection : IDisposable
{
    /// <summary>
    /// Milliseconds; it bounds the socket send and receive, the connect, each write and each wait
    /// for a reply.
    /// </summary>
    private const int Timeout = 3000;
    
    /// <summary>
    /// Static, so numbering continues across reconnects and across every instance in the process.
    /// Formatted as five digits, e.g. 7 becomes "00007".
    /// </summary>
    private static int _sequence = 1;


    private readonly LiveFisSettings _settings;

    /// <summary>
    /// Cancelled only by Dispose; every await in the class observes it.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();
    private TcpClient? _currentClient;


    public LiveFisConnection(LiveFisSettings settings, LiveFisMode mode)
    {
        _settings = settings;
        Mode = mode;
    }

    public LiveFisMode Mode { get; }


    public void Dispose()
    {
        // Cancelling first makes pending awaits stop and stops GetClientAsync from opening a new
        // connection.
        _cancellation.Cancel();
        DisconnectLocked();
    }

    public Task ConnectAsync()
    {
        // The keepalive goes through the full send and receive path, so connecting fails unless
        // the server acknowledges it.
        var liveTiming = new Livetiming
        {
            keepalive = new Keepalive()
        };
        return SendAsync(liveTiming);
    }

    public Task SendAsync(Livetiming liveTiming)
    {
        liveTiming.codex = _settings.Codex;
        liveTiming.password = _settings.Password;
        // The number is taken before sending, so a failed send still uses up a sequence value.
        liveTiming.sequence = (_sequence++).ToString("00000");

        return SendAndReceiveAsync(liveTiming);
    }

    /// <summary>
    /// Writes the text as given: no sequence stamping, no flush, no timeout and no wait for a
    /// reply.
    /// </summary>
    public async Task SendRawAsync(string xml)
    {
        var client = await GetClientAsync();
        var stream = client.GetStream();
        var bytes = Encoding.UTF8.GetBytes(xml);
        await stream.WriteAsync(bytes, _cancellation.Token);
    }

    private async Task<TcpClient> GetClientAsync()
    {
        if (_cancellation.IsCancellationRequested)
        {
            throw new ObjectDisposedException("LiveFisConnection");
        }

        // TcpClient.Connected reflects the last socket operation, so a dropped link is noticed
        // only after a read or write fails.
        if (_currentClient is { Connected: true })
        {
            return _currentClient;
        }

        DisconnectLocked();

        _currentClient = new TcpClient
        {
            SendTimeout = Timeout,
            ReceiveTimeout = Timeout
        };
        var client = _currentClient;

        Log.Warning("Live fis connecting");
        var port = Mode == LiveFisMode.Jumping ? _settings.PortJp : _settings.PortCc;

        // The token overload returns a ValueTask, hence AsTask; WaitAsync throws TimeoutException
        // if connecting takes longer than Timeout.
        await client.ConnectAsync(_settings.Host ?? "", port, _cancellation.Token).AsTask()
            .WaitAsync(TimeSpan.FromMilliseconds(Timeout), _cancellation.Token);

        return client;
    }

    /// <summary>
    /// Does nothing when there is no client, so Dispose and the retry path can call it
    /// unconditionally.
    /// </summary>
    private void DisconnectLocked()
    {
        if (_currentClient == null)
        {
            return;
        }

        Log.Warning("Live fis disconnecting");
        _currentClient.TryDispose();
        _currentClient = null;
    }

    
    private async Task SendAndReceiveAsync(Livetiming liveTiming)
    {
        var xml = Serialize(liveTiming);

        var stream = await WriteRetryAsync(xml);

        // A reply that does not finish within Timeout surfaces as TimeoutException to the caller.
        await ReceiveAsync(liveTiming, stream)
                .WaitAsync(TimeSpan.FromMilliseconds(Timeout), _cancellation.Token);
    }

    /// <summary>
    /// On any write failure the client is dropped and the write is tried once more on a fresh
    /// connection; a second failure propagates.
    /// </summary>
    private async Task<NetworkStream> WriteRetryAsync(string xml)
    {
        try
        {
            return await WriteAsync(xml);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Live fis send");

            DisconnectLocked();
            return await WriteAsync(xml);
        }
    }

    private async Task<NetworkStream> WriteAsync(string xml)
    {
        var client = await GetClientAsync();
        var stream = client.GetStream();

        // WaitAsync only stops waiting after Timeout; it does not abort the write still running
        // inside Task.Run.
        await Task.Run(async () =>
            {
                var bytes = Encoding.UTF8.GetBytes(xml);
                await stream.WriteAsync(bytes, _cancellation.Token);
                await stream.FlushAsync(_cancellation.Token);
            }, _cancellation.Token)
            .WaitAsync(TimeSpan.FromMilliseconds(Timeout), _cancellation.Token);

        return stream;
    }

    /// <summary>
    /// Each outer pass reads one reply document with a new XmlReader. A livetiming element that
    /// closes without the expected sequence is treated as an unrelated message, and the next one is
    /// read. An error element's text ends the wait at once.
    /// </summary>
    private async Task ReceiveAsync(Livetiming liveTiming, NetworkStream stream)
    {
        var done = false;
        string? error = null;

        while (!done)
        {
            var found = false;
            var ended = false;
            var elementName = "";
            // Disposed at the end of each pass; with default settings the reader leaves the
            // network stream open.
            using var reader = XmlReader.Create(stream, new XmlReaderSettings
            {
                Async = true
            });
            while (!ended && await reader.ReadAsync())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        elementName = reader.Name;
                        while (reader.MoveToNextAttribute())
                        {
                            // Any attribute of the livetiming element equal to the sequence counts
                            // as a match, not only the sequence attribute.
                            if (elementName == "livetiming" && reader.Value == liveTiming.sequence)
                            {
                                found = true;
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        if (elementName == "error")
                        {
                            error = reader.Value;
                            done = true;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "livetiming")
                        {
                            if (found)
                            {
                                done = true;
                            }
                            ended = true;
                        }
                        elementName = "";
                        break;
                }
            }
        }

        if (!string.IsNullOrEmpty(error))
        {
            // Raised only after the loop, carrying the server's error text.
            throw new LiveFisException(error);
        }
    }

    /// <summary>
    /// Produces a single-line message. Indenting with empty indent characters puts each element on
    /// its own line, so lines with a p6 or p4 nil attribute can be dropped whole. Leftover type
    /// attributes and namespace declarations with those prefixes are then removed, and finally all
    /// newlines are removed.
    /// </summary>
    private static string Serialize(Livetiming liveTiming)
    {
        // A plain StringWriter reports UTF-16, which the XML declaration would repeat; this one
        // reports UTF-8.
        using var stream = new StringWriterWithEncoding(Encoding.UTF8);
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings
               {
                   Indent = true,
                   IndentChars = "",
                   NewLineChars = "\n"
               }))
        {
            var ser = new XmlSerializer(typeof(Livetiming));
            var ns = new XmlSerializerNamespaces();
            // An empty prefix mapping keeps the serializer from adding its default xsi and xsd
            // declarations to the root.
            ns.Add("", "");
            ser.Serialize(writer, liveTiming, ns);

            var result = stream.ToString();
            result = Regex.Replace(result, ".*p6:nil=\"true\".*", string.Empty);
            result = Regex.Replace(result, " p6:type=\".+?\"", string.Empty);
            result = Regex.Replace(result, " xmlns:p6=\".+?\"", string.Empty);
            result = Regex.Replace(result, ".*p4:nil=\"true\".*", string.Empty);
            result = Regex.Replace(result, " p4:type=\".+?\"", string.Empty);
            result = Regex.Replace(result, " xmlns:p4=\".+?\"", string.Empty);
            result = result.Replace("\n", "");
            
            return result;
        }
    }
}

/// <summary>
/// Exposes the error text received from the live timing server as the exception message.
/// </summary>
public class LiveFisException : Exception
{
    public LiveFisException(string error)
    {
        Message = error;
    }

    public override string Message { get; }
}
