/*
 * Common base for the judge data events: fixes the judge type and an optional round and bib at
 * construction.
 */
namespace SelreLin.Servers.Types;

public abstract class JudgeDataEventArgs : EventArgs
{
    public JudgeDataEventArgs(JudgeType type, string? round, string? bib)
    {
        Type = type;
        Round = round;
        Bib = bib;
    }

    public JudgeType Type { get; }
    public string? Round { get; }
    public string? Bib { get; }
}
