using System.Net;
using System.Text.Json.Serialization;

namespace SelreLin.Discovery;

/// <summary>
/// A service this program announces on the LAN.
/// </summary>
public record ResponseService(int Port, string Type, int Version, string? Data);

/// <summary>
/// A service found on the LAN; <see cref="Address"/> is where the answer came from.
/// </summary>
public record ServiceInfo(int Port, string Type, int Version, string? Data, string? Hostname)
{
    [JsonIgnore]
    public IPAddress? Address { get; set; }

    /// <summary>"address:port hostname (formatted data)"; the first word is the address to connect to.</summary>
    public string GetAddressAndHostname(string? scheme, Func<ServiceInfo, string?>? format)
    {
        var name = format?.Invoke(this);
        var endPoint = Address == null ? $":{Port}" : new IPEndPoint(Address, Port).ToString();
        return $"{scheme}{endPoint} {Hostname}{(string.IsNullOrEmpty(name) ? "" : $" ({name})")}".Trim();
    }
}

internal record SearchRequest(string Search);
