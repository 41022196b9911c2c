/*
 * Supplies TV information, start lists, result lists, athlete and team data, each possibly null,
 * filtered by optional round, class and group ids.
 */
namespace SelreLin.Servers.Types;

public interface ITvDataProvider
{
    /// <summary>
    /// Shared constant -1, named for selecting all ids.
    /// </summary>
    public const int IdAll = -1;

    public Tv.InformationResponse? GetInformation();
    public Tv.StartListResponse? GetStartList(int? roundId, int? classId, int? groupId);
    public Tv.ResultListResponse? GetResultList(int? roundId, int? classId);
    public Tv.AthleteResponse? GetAthlete(int? athleteId, int? roundId);
    public Tv.TeamStartListResponse? GetTeamStartList(int? roundId, int? classId, int? groupId);
    public Tv.TeamResultListResponse? GetTeamResultList(int? roundId, int? classId);
    /// <summary>
    /// Unlike the getters, this never returns null.
    /// </summary>
    public Tv.Message CreateAllMessage();
}
