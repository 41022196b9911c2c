namespace SelreLin.Net.Communication.Emit;

/// <summary>
/// Emit GPRS service: GET ?serial={number}&amp;{query} answers the station's messages, one a line.
/// </summary>
public class GprsClient(string host, string serialNumber) : HttpPollClient(host)
{
    public string SerialNumber { get; } = serialNumber;

    public EmitMessage[] Get(string query, TimeSpan timeout)
    {
        var text = Get($"?serial={Uri.EscapeDataString(SerialNumber)}&{query.Replace(" ", "%20")}", timeout, null, out var success);
        if (!success)
            throw new HttpRequestException($"GPRS service {Host}: {text}");

        return text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries).Select(x => new EmitMessage(x)).ToArray();
    }
}
