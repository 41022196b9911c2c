/*
 * Network helpers for connection settings: ParseHostPort checks and splits a typed address,
 * GetHttpAddress turns an address into an http base address, and GetLocalAddress finds an IPv4
 * address of this machine. They share no state and can be called in any order.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SelreLin.Lib;

public static class Net
{
    /// <summary>Splits "host[:port]" (host name, IPv4 or [IPv6]); the port falls back to <paramref name="defaultPort"/>.</summary>
    public static bool ParseHostPort(string address, int defaultPort, out string? host, out int port)
    {
        host = null;
        // Port keeps this default unless a port is written; on a false result host and port may
        // hold partial values.
        port = defaultPort;
        address = address.Trim();
        if (address.Length == 0)
            return false;

        string? portText = null;
        if (address.StartsWith('['))
        {
            // "[::1]:8080" gives host "::1" and port 8080; any character other than ':' after the
            // bracket fails.
            var end = address.IndexOf(']');
            if (end < 0) return false;
            host = address[1..end];
            var rest = address[(end + 1)..];
            if (rest.Length > 0)
            {
                if (rest[0] != ':') return false;
                portText = rest[1..];
            }
        }
        else if (address.Count(c => c == ':') == 1)
        {
            // Exactly one colon, so "pc:5000" splits into "pc" and 5000.
            var i = address.IndexOf(':');
            host = address[..i];
            portText = address[(i + 1)..];
        }
        else
        {
            // Reached with no colon, or with several such as "fe80::1", which stays the whole host
            // and uses the default port.
            host = address;
        }

        // "pc:" leaves empty port text, which fails TryParse; "pc:70000" is out of range and fails
        // too.
        if (portText != null && (!int.TryParse(portText, out port) || port is < 1 or > 65535))
            return false;
        // Catches an empty host such as the one from ":80".
        if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
            return false;
        return true;
    }

    /// <summary>"host[:port]" or a full URL to an http base address ending in a slash.</summary>
    public static string GetHttpAddress(string address)
    {
        address = address.Trim();
        if (!address.Contains("://"))
            address = "http://" + address;
        return address.EndsWith('/') ? address : address + "/";
    }

    /// <summary>The first IPv4 address of a running network interface other than loopback.</summary>
    public static string? GetLocalAddress()
    {
        // Gives null when no interface qualifies; the first match follows the order the system
        // lists interfaces in.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
            ?.ToString();
    }
}
