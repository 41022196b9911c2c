/*
 * Source of the judge status for an optional timestamp and of the competition data.
 */
namespace SelreLin.Servers.Types;

public interface IJudgeDataProvider
{
    JudgeStatus GetStatus(long? timestamp);
    JudgeCompetition GetCompetition();
}
