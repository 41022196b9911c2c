// Stand-in for the maker's online live-results service, which cannot be had: the list of online competitions is empty.
namespace SelreLin.Core.Net;

public class OnlineCompetition
{
    public string? Name { get; init; }
    public DateTime StartTime { get; init; }
    public string? Token { get; init; }
    public bool HasData { get; init; }
    public bool DayPast => StartTime.Date < DateTime.Today;
}

public static class LiveUtil
{
    public static Task<OnlineCompetition[]> GetCompetitions() => Task.FromResult(Array.Empty<OnlineCompetition>());
}
