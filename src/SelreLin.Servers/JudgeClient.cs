/*
 * Sends commands to a judge server, opening a new TCP connection for each call, at an address
 * written as "host" or "host:port" with 8001 as the default port. Each command is a
 * newline-terminated line built by StringUtility.EscapeList. SendCommand requires the reply "ok",
 * while GetStatus parses an XML reply into JudgeStatus. GetStatus also brackets its round trip
 * with _timeSync.BeginSync and EndSync, and ConvertToTimestamp relies on that sync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using SelreLin.Lib;
using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public class JudgeClient
{
    private const int DefaultPort = 8001;

    private readonly TimeSync _timeSync = new();

    public long? ConvertToTimestamp(DateTime? time)
    {
        // Returns null as long as _timeSync does not report being synced.
        return _timeSync.IsSynced ? _timeSync.ConvertToTimestamp(time) : null;
    }

    public void SendDistance(string address, string round, string bib, double distance, int landing, long timestamp)
    {
        var command = StringUtility.EscapeList("set", "distance", round, bib, distance.ToString(CultureInfo.InvariantCulture), timestamp) + "\n";
        // The landing line is appended only for positive landing values, so both commands travel
        // in one request.
        if (landing > 0)
            command += StringUtility.EscapeList("set", "landing", round, bib, landing) + "\n";

        SendCommand(address, command);
    }

    public void SendPhotoFinish(string address, Dictionary<string, int?> bibOrders)
    {
        var bibs = new List<string>();
        // Each bib is followed by its order, with null orders sent as empty text, so {"12": 1,
        // "7": null} becomes "12,1,7,".
        foreach (var (bib, order) in bibOrders)
        {
            bibs.Add(bib);
            bibs.Add(order?.ToString() ?? "");
        }

        var command = StringUtility.EscapeList("set", "photofinish", null, null, string.Join(',', bibs)) + "\n";
        SendCommand(address, command);
    }

    public JudgeStatus? GetStatus(string address)
    {
        using var client = CreateClient(address);

        var command = StringUtility.EscapeList("get", "status") + "\n";
        var data = Encoding.UTF8.GetBytes(command);
        var stream = client.GetStream();

        // The sync begins just before the request is written and ends only when the reply carries
        // a positive timestamp.
        _timeSync.BeginSync();
        stream.Write(data, 0, data.Length);

        var xml = ReadStream(stream);
        if (string.IsNullOrEmpty(xml)) return null;

        var status = JudgeObject.FromXml<JudgeStatus>(xml);
        if (status.Timestamp > 0)
            _timeSync.EndSync(status.Timestamp!.Value);

        return status;
    }

    private static void SendCommand(string address, string command)
    {
        using var client = CreateClient(address);

        var data = Encoding.UTF8.GetBytes(command);
        var stream = client.GetStream();

        stream.Write(data);

        var response = ReadStream(stream).Trim();
        if (response != "ok")
            throw new InvalidResponseException(response);
    }

    private static string ReadStream(NetworkStream stream)
    {
        var data = new byte[1024];

        using var ms = new MemoryStream();

        int numBytesRead;
        // Reads until the server closes the connection, so the reply is complete only after the
        // peer hangs up; a silent peer makes Read throw after the 3000 ms receive timeout.
        while ((numBytesRead = stream.Read(data, 0, data.Length)) > 0)
        {
            ms.Write(data, 0, numBytesRead);
        }

        return Encoding.UTF8.GetString(ms.ToArray(), 0, (int) ms.Length);
    }

    private static TcpClient CreateClient(string address, int timeout = 3000)
    {
        ParseAddress(address, out var hostname, out var port);

        if (string.IsNullOrWhiteSpace(hostname))
            throw new Exception("Server address has not been set");

        if (port == 0)
            throw new Exception("Invalid port");

        var client = new TcpClient
        {
            SendTimeout = timeout,
            ReceiveTimeout = timeout
        };

        // The connect is bounded by waiting on ConnectAsync, because the TcpClient timeouts cover
        // only sending and receiving.
        if (!client.ConnectAsync(hostname, port).Wait(timeout))
            throw new Exception("Failed to connect");

        return client;
    }

    private static void ParseAddress(string address, out string hostname, out int port)
    {
        var sepIndex = address.IndexOf(':');

        if (sepIndex == -1)
        {
            hostname = address;
            port = DefaultPort;
            return;
        }

        hostname = address[..sepIndex];

        // "host:9000" yields port 9000; an unparsable port leaves port at 0, which CreateClient
        // rejects.
        if (!int.TryParse(address[(sepIndex + 1)..], out port) && port > 0)
            port = DefaultPort;
    }
}
