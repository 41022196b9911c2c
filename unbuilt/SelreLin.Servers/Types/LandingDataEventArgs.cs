/*
 * Carries a landing judge value as an integer, under the Landing type with optional round and bib.
 */
namespace SelreLin.Servers.Types;

public class LandingDataEventArgs : JudgeDataEventArgs
{
    public LandingDataEventArgs(int landing, string? round = null, string? bib = null)
        : base(JudgeType.Landing, round, bib)
    {
        Landing = landing;
    }

    public int Landing { get; }
}
