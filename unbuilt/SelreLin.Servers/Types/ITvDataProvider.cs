/*
 * Supplies the text bodies TvServer returns for each request path; the startlist and resultlist
 * methods get the already parsed query parameters, each possibly null.
 */
namespace SelreLin.Servers.Types;

public interface ITvDataProvider
{
    string GetEvents();
    string GetWind();
    string GetRacelist();
    string GetJudges();
    string GetJury();
    string GetStartlist(string? paramClassName, int? paramGroup, int? paramStartAt, int? paramCount, int? paramRound, int? paramBib, bool paramTeamOn);
    string GetResultlist(string? paramClassName, int? paramStartAt, int? paramCount, int? paramRound, int? paramBib, bool paramTeamOn);
}
