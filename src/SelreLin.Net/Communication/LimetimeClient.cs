/*
 * Fetches the race list, and the laps of the selected race, from the Limetime API as JSON, using
 * the web defaults (camelCase, case-insensitive names). A failed status becomes a
 * LimetimeException carrying the service's message, or the raw body if it holds none.
 */
using System.Text.Json;

namespace SelreLin.Net.Communication;

/// <summary>
/// Limetime API: GET races and races/{id}/laps with the key in the X-Api-Key header; errors answer {"message": ...}.
/// </summary>
public class LimetimeClient(string host, string apiKey, int interval) : HttpPollClient(host)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Every request waits at most this long, unless Stop cancels it earlier.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    public string ApiKey { get; } = apiKey;

    public int UpdateInterval { get; } = interval;

    public ListEntry? SelectedRace { get; set; }

    public ListEntry[] GetList() => Get<ListEntry[]>("races");

    /// <summary>
    /// Throws before any request when no race is selected or its Id is null.
    /// </summary>
    public Lap[] GetLaps() => Get<Lap[]>($"races/{SelectedRace?.Id ?? throw new InvalidOperationException("No race selected")}/laps");

    private T Get<T>(string uri)
    {
        var text = Get(uri, RequestTimeout, r => r.Headers.Add("X-Api-Key", ApiKey), out var success);
        if (!success)
            throw new LimetimeException(ErrorMessage(text));

        // A body of JSON null deserializes to null and is reported as an empty answer.
        return JsonSerializer.Deserialize<T>(text, Json) ?? throw new LimetimeException("Empty answer");
    }

    private static string ErrorMessage(string text)
    {
        try
        {
            // Falls back to the raw body when it is not JSON or has no message field.
            return JsonSerializer.Deserialize<ErrorAnswer>(text, Json)?.Message ?? text;
        }
        catch (JsonException)
        {
            return text;
        }
    }

    private record ErrorAnswer(string? Message);

    public class ListEntry
    {
        public string? Id { get; set; }
        public RaceInfo? Race { get; set; }
        public DateTime? StartDateTime { get; set; }
        public double TimeZone { get; set; }
    }

    public class RaceInfo
    {
        public string? DisplayNamePrimary { get; set; }
    }

    public class Lap
    {
        public DateTime? LapDateTime { get; set; }
        public int LapIndex { get; set; }
        public int? RegistrationNumber { get; set; }
    }

    public class LimetimeException(string? message) : Exception(message)
    {
        public string? LimetimeMessage { get; } = message;
    }
}
