/*
 * Carries one integer landing value as judge event data under the landing judge type, with an
 * optional round and bib.
 */
namespace SelreLin.Servers.Types
{
    public class LandingDataEventArgs(int landing, string? round = null, string? bib = null) : JudgeDataEventArgs(JudgeType.Landing, round, bib)
    {
        public int Landing { get; } = landing;
    }
}
