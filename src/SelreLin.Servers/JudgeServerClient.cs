/*
 * Serves one TCP connection from a judge device: a long-running receive loop reads one packet at a
 * time, detects which of two wire formats it uses, and turns it into judge data events. Binary
 * legacy packets are decoded from fixed byte offsets, and the connection is closed after one. Text
 * packets carry escaped command lines ("ping", "get", "set"); the first line's result is written
 * back, and the connection stays open only after a "pong". Outgoing XML messages share a lock with
 * command replies, so writes never interleave. Received data goes to subscribers of Received, and
 * the owner learns of shutdown through Closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SelreLin.Lib;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public sealed class JudgeServerClient
{
    /// <summary>
    /// Protocol version returned to clients for "get version".
    /// </summary>
    private const int Version = 3;

    private readonly DateTime _createTime;
    /// <summary>
    /// Serializes all writes to the socket stream, because SendMessage and command replies can run
    /// on different threads.
    /// </summary>
    private readonly object _writeLock = new();

    public JudgeServerClient(JudgeServer server, TcpClient client, IJudgeDataProvider dataProvider)
    {
        _createTime = DateTime.UtcNow;
        Server = server;
        Client = client;
        DataProvider = dataProvider;
        client.GetStream().WriteTimeout = 3000;
    }

    public event EventHandler<JudgeDataEventArgs>? Received;
    public event EventHandler<EventArgs>? Closed;

    public JudgeServer Server { get; }
    public TcpClient Client { get; }
    public IJudgeDataProvider DataProvider { get; }

    /// <summary>
    /// Becomes true one second after construction; until then SendMessage drops messages silently.
    /// </summary>
    private bool AllowBroadcasts => (DateTime.UtcNow - _createTime).TotalSeconds >= 1;

    /// <summary>
    /// Must be called once after the event handlers are attached; the loop runs on its own
    /// long-running task.
    /// </summary>
    public void Start()
    {
        Task.Factory.StartNew(ReceiveLoop, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Raises Closed even when closing the socket throws, and is reached again from several paths
    /// (empty read, failed write, legacy packet), so Closed can fire more than once for one
    /// connection.
    /// </summary>
    public void Close()
    {
        try
        {
            Client.Close();
        }
        catch
        {
        }

        Closed?.Invoke(this, EventArgs.Empty);
    }

    public void SendMessage(JudgeObject message)
    {
        if (!AllowBroadcasts) return;
        var xml = message.ToXml();
        var data = Encoding.UTF8.GetBytes(xml);
        Write(data);
    }

    private void OnReceived(JudgeDataEventArgs e)
    {
        Received?.Invoke(this, e);
    }

    /// <summary>
    /// Any write failure closes the connection and is then rethrown to the caller.
    /// </summary>
    private void Write(byte[] data)
    {
        try
        {
            lock (_writeLock)
            {
                var stream = Client.GetStream();
                if (stream.CanWrite) stream.Write(data, 0, data.Length);
            }
        }
        catch
        {
            Close();
            throw;
        }
    }

    /// <summary>
    /// Each pass reads one whole packet; a zero-length packet (timeout or end of stream) or any
    /// exception ends the loop and closes the connection.
    /// </summary>
    private void ReceiveLoop()
    {
        var reader = new StreamReader(Client.GetStream());

        while (Client.Connected)
        {
            try
            {
                var bytes = reader.Read(out var isLegacy);
                if (bytes.Length == 0)
                {
                    Close();
                    break;
                }

                if (isLegacy)
                    HandleLegacyProtocol(bytes);
                else
                    HandleNewProtocol(bytes);
            }
            catch
            {
                Close();
                break;
            }
        }
    }

    private void HandleLegacyProtocol(byte[] data)
    {
        var message = ParseLegacy(data, data.Length);
        if (message is not null) OnReceived(message);
        Close();
    }

    /// <summary>
    /// Byte 0 holds the judge type, and values start at byte 4 as 32-bit floats in the machine's
    /// byte order. For style types the style value is 20 minus that float: a float of 2.5 gives
    /// 17.5.
    /// </summary>
    private JudgeDataEventArgs? ParseLegacy(byte[] buffer, int length)
    {
        var type = (JudgeType)buffer[0];
        if (
            type == JudgeType.StyleA ||
            type == JudgeType.StyleB ||
            type == JudgeType.StyleC ||
            type == JudgeType.StyleD ||
            type == JudgeType.StyleE
        )
        {
            var d = (decimal)BitConverter.ToSingle(buffer, 4);
            return ParseLegacyStyle(buffer, length, type, 20M - d);
        }

        // Landing reads a single byte at offset 4 instead of a float.
        if (type == JudgeType.Landing) return new LandingDataEventArgs(buffer[4]);
        {
            var d = (decimal)BitConverter.ToSingle(buffer, 4);
            if (type == JudgeType.Speed) return new SpeedDataEventArgs(false, d);
            if (type == JudgeType.Distance) return new DistanceDataEventArgs(d);
        }


        return null;
    }

    /// <summary>
    /// Packets of at least 20 bytes carry three more floats at offsets 8, 12 and 16; shorter ones
    /// give the style value alone.
    /// </summary>
    private JudgeDataEventArgs ParseLegacyStyle(byte[] buffer, int length, JudgeType type, decimal style)
    {
        if (length >= 20)
        {
            var flight = (decimal)BitConverter.ToSingle(buffer, 8);
            var landing = (decimal)BitConverter.ToSingle(buffer, 12);
            var outrun = (decimal)BitConverter.ToSingle(buffer, 16);
            return new StyleDataEventArgs(type, style, flight, landing, outrun);
        }

        return new StyleDataEventArgs(type, style);
    }

    /// <summary>
    /// ParseTextCommand always returns a string (at least "ok"), so response keeps the first line's
    /// result. Parse errors thrown while handling a command are only logged: no reply is sent, and
    /// the connection stays open for the next packet.
    /// </summary>
    private void HandleNewProtocol(byte[] data)
    {
        try
        {
            var text = Encoding.UTF8.GetString(data);
            string? response = null;
            var lines = text.Split('\n');
            foreach (var line in lines)
            {
                var r = ParseTextCommand(line);
                response ??= r;
            }

            if (!Client.Connected) return;
            if (!string.IsNullOrEmpty(response)) Write(Encoding.UTF8.GetBytes(response + "\n"));
            if (response != "pong") Close();
        }
        catch
        {
            Log.Warning("Invalid packet");
        }
    }

    /// <summary>
    /// Lines are handled in order, and the first "ping", "get" or failed password check stops the
    /// rest. A "set" that succeeds, or an unrecognized name, leaves the response unset, so the
    /// result falls back to "ok".
    /// </summary>
    private string? ParseTextCommand(string text)
    {
        string? response = null;
        var lines = text.Split('\n');
        foreach (var line in lines)
        {
            if (string.IsNullOrEmpty(line)) continue;
            var command = StringUtility.UnescapeList(line);
            if (command.Length == 0)
            {
                response = "error";
                break;
            }


            var name = command[0];
            if (name == "ping")
            {
                response = "pong";
                break;
            }

            if (name == "get")
            {
                response = Get(command);
                break;
            }

            if (name == "set")
                try
                {
                    Set(command);
                }
                catch (AuthFailedException)
                {
                    response = "unauthorized";
                    break;
                }
        }

        return response ?? "ok";
    }

    /// <summary>
    /// Arguments are: type code, round, bib, then type-specific values. Missing arguments or values
    /// that do not parse throw, and the exception reaches HandleNewProtocol. Unknown type codes
    /// raise no event.
    /// </summary>
    private void Set(string[] args)
    {
        var type = GetJudgeType(args[1]);

        var round = args[2];
        var bib = args[3];

        var cmdArgs = args.Skip(4).ToArray();

        switch (type)
        {
            case JudgeType.StyleA:
            case JudgeType.StyleB:
            case JudgeType.StyleC:
            case JudgeType.StyleD:
            case JudgeType.StyleE:
                // With four values, the first is a start-line value turned into a style value (2.5
                // gives 17.5), and the other three are passed on as they are. With any other
                // count, only the first value is used, as the style value itself.
                if (cmdArgs.Length == 4)
                {
                    var tStartLine = ParseDecimal(cmdArgs[0]);
                    var styleTime = 20 - tStartLine;
                    var tInrun = ParseDecimal(cmdArgs[1]);
                    var tJump = ParseDecimal(cmdArgs[2]);
                    var tTotal = ParseDecimal(cmdArgs[3]);
                    OnReceived(new StyleDataEventArgs(type, styleTime, tInrun, tJump, tTotal, round, bib));
                    break;
                }
                else
                {
                    var style = ParseDecimal(cmdArgs[0]);
                    OnReceived(new StyleDataEventArgs(type, style, null, null, null, round, bib));
                }

                break;
            case JudgeType.Distance:
                var distance = ParseDecimal(cmdArgs[0]);
                // The timestamp is optional and is kept only when it is a positive whole number.
                var timestamp = cmdArgs.Length >= 2 ? ParseTimestamp(cmdArgs[1]) : null;
                OnReceived(new DistanceDataEventArgs(distance, timestamp, false, round, bib));
                break;
            case JudgeType.Speed:
                var speed = ParseDecimal(cmdArgs[0]);
                OnReceived(new SpeedDataEventArgs(false, speed, null, round, bib));
                break;
            case JudgeType.Landing:
                var marks = int.Parse(cmdArgs[0]);
                OnReceived(new LandingDataEventArgs(marks, round, bib));
                break;
            case JudgeType.EquipmentControl:
            {
                var password = cmdArgs[0];
                // Enum.Parse accepts member names or numbers; an unparsable value throws before
                // the password is checked.
                var flags = (EquipmentFlag)Enum.Parse(typeof(EquipmentFlag), cmdArgs[1]);
                var comments = cmdArgs[2];
                if (ValidatePassword(password))
                    OnReceived(new EquipmentControlDataEventArgs(flags, comments, round, bib));
                else
                    throw new AuthFailedException();
                break;
            }
            case JudgeType.Measurements:
            {
                var password = cmdArgs[0];
                var comment = cmdArgs[1];
                var measuredBy = cmdArgs[2];
                // These use TryParseDecimal, so a blank or malformed measurement becomes null
                // instead of failing the command.
                var height = TryParseDecimal(cmdArgs[3]);
                var crotch = TryParseDecimal(cmdArgs[4]);
                var arm = TryParseDecimal(cmdArgs[5]);
                var neck = TryParseDecimal(cmdArgs[6]);
                var foot = TryParseDecimal(cmdArgs[7]);

                var skis = TryParseDecimal(cmdArgs[8]);
                if (ValidatePassword(password))
                    OnReceived(new MeasurementsDataEventArgs(bib, comment, measuredBy, height, crotch,
                                                             arm, neck, foot, skis));
                else
                    throw new AuthFailedException();

                break;
            }
            case JudgeType.PhotoFinish:
            {
                // The first value is a comma list of key,value pairs: "1,5,2,x" gives {1: 5, 2:
                // null}. An unpaired last item is skipped, and a repeated key keeps its last
                // value.
                var dict = cmdArgs[0].Split(',');
                var boats = new Dictionary<string, int?>();
                for (var i = 0; i < dict.Length - 1; i += 2)
                {
                    var key = dict[i];

                    if (int.TryParse(dict[i + 1], out var value))
                        boats[key] = value;
                    else
                        boats[key] = null;
                }

                OnReceived(new PhotoFinishEventArgs(boats));
                break;
            }
        }
    }

    /// <summary>
    /// When the server password is null or empty, any password is accepted.
    /// </summary>
    private bool ValidatePassword(string password)
    {
        if (password == Server.EquipmentControlPassword) return true;
        if (string.IsNullOrEmpty(Server.EquipmentControlPassword)) return true;
        return false;
    }

    private static long? ParseTimestamp(string value)
    {
        if (long.TryParse(value, out var intVal) && intVal > 0) return intVal;
        return null;
    }

    private static JudgeType GetJudgeType(string type)
    {
        return type switch
               {
                   "a" => JudgeType.StyleA,
                   "b" => JudgeType.StyleB,
                   "c" => JudgeType.StyleC,
                   "d" => JudgeType.StyleD,
                   "e" => JudgeType.StyleE,
                   "distance" => JudgeType.Distance,
                   "speed" => JudgeType.Speed,
                   "landing" => JudgeType.Landing,
                   "ec" => JudgeType.EquipmentControl,
                   "meas" => JudgeType.Measurements,
                   "photofinish" => JudgeType.PhotoFinish,
                   _ => JudgeType.Unknown
               };
    }

    /// <summary>
    /// Returns null for an unknown or missing topic, which ParseTextCommand turns into "ok".
    /// "status" passes a null timestamp when the wind client cannot convert the current time.
    /// </summary>
    private string? Get(string[] args)
    {
        if (args.Length < 2) return null;
        switch (args[1])
        {
            case "version":
                return Version.ToString();
            case "status":
            {
                long? timestamp = null;
                try
                {
                    timestamp = Server.WindClient.ConvertToTimestamp(DateTime.UtcNow);
                }
                catch
                {
                }

                return DataProvider.GetStatus(timestamp).ToXml();
            }
            case "competition":
                return DataProvider.GetCompetition().ToXml();
            default:
                return null;
        }
    }

    /// <summary>
    /// Uses the default number style with invariant culture, so "12.5" parses whatever the system
    /// locale is; bad input throws.
    /// </summary>
    private static decimal ParseDecimal(string s) => decimal.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Only a decimal point is allowed, so signs, spaces and thousands separators give null: "-1"
    /// and " 3" both return null.
    /// </summary>
    private static decimal? TryParseDecimal(string s)
    {
        if (decimal.TryParse(s, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var value)) 
            return value;
        return null;
    }

    /// <summary>
    /// Splits the byte stream into packets. The first read waits without a time limit. After that,
    /// a read that times out or returns nothing ends the packet, as does a blank line ("\n\n") at
    /// the end of the data.
    /// </summary>
    public class StreamReader
    {
        public const int ShortTimeout = 10;

        public const int LongTimeout = 500;
        private readonly byte[] _readBuffer = new byte[4096];
        private readonly Stream _stream;

        public StreamReader(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// After the first chunk the timeout is shortened: 10 ms for what looks like a single
        /// command, 500 ms otherwise. A legacy packet is returned as soon as its first chunk
        /// arrives.
        /// </summary>
        public byte[] Read(out bool isLegacy)
        {
            _stream.ReadTimeout = -1;
            using var memory = new MemoryStream();
            isLegacy = false;
            while (true)
            {
                var read = TryRead();
                if (read <= 0) return memory.ToArray();
                var isFirst = memory.Length == 0;
                memory.Write(_readBuffer, 0, read);
                if (isFirst)
                {
                    isLegacy = IsLegacyProtocol(_readBuffer, read);
                    if (isLegacy) break;
                }

                var buffer = memory.GetBuffer();
                if (memory.Length >= 2 && buffer[memory.Length - 1] == '\n' &&
                    buffer[memory.Length - 2] == '\n') break;
                if (isFirst) _stream.ReadTimeout = IsLikelySingleCommand(_readBuffer, read) ? ShortTimeout : LongTimeout;
            }

            return memory.ToArray();
        }

        private int TryRead()
        {
            try
            {
                return _stream.Read(_readBuffer, 0, _readBuffer.Length);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Examples: "ping\n" does not start with "set ", so it gives true; "set a 1 7 18\n" has
        /// its only newline at the end, so true; two "set" lines in one chunk give false. Chunks
        /// longer than 100 bytes or shorter than 4 bytes always give false.
        /// </summary>
        private bool IsLikelySingleCommand(byte[] buffer, int count)
        {
            if (count > 100) return false;
            if (count < 4) return false;

            var str = Encoding.UTF8.GetString(buffer, 0, count);
            if (!str.StartsWith("set ")) return true;
            return str.IndexOf("\n", StringComparison.Ordinal) == str.Length - 1;
        }

        /// <summary>
        /// A zero second byte marks a binary legacy packet, since text commands do not contain zero
        /// bytes.
        /// </summary>
        private bool IsLegacyProtocol(byte[] buffer, int count)
        {
            return count >= 2 && buffer[1] == 0;
        }
    }
}
