/*
 * Supplies judge status for an optional timestamp, and competition data; either result may be
 * null.
 */
namespace SelreLin.Servers.Types;

public interface IJudgeDataProvider
{
    public JudgeStatus? GetStatus(long? timestamp);
    public JudgeCompetition? GetCompetition();
}
