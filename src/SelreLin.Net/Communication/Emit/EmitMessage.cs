namespace SelreLin.Net.Communication.Emit;

/// <summary>
/// Emit message: TAB separated fields, each a code character followed by its value.
/// </summary>
public class EmitMessage
{
    public EmitMessage(string raw)
    {
        Raw = raw;
        Args = raw.Split('\t', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        Codes = new string(Args.Select(x => x[0]).ToArray());
    }

    public string Raw { get; }

    public string[] Args { get; }

    public string Codes { get; }

    public override string ToString() => Raw;
}
