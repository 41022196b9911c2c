/*
 * Carries an equipment control verdict, a flag from EquipmentFlag plus a reason text, under the
 * EquipmentControl judge type with optional round and bib.
 */
namespace SelreLin.Servers.Types;

public class EquipmentControlDataEventArgs : JudgeDataEventArgs
{
    public EquipmentControlDataEventArgs(EquipmentFlag flag, string reason, string? round = null, string? bib = null)
        : base(JudgeType.EquipmentControl, round, bib)
    {
        Flag = flag;
        Reason = reason;
    }

    public EquipmentFlag Flag { get; set; }
    public string Reason { get; set; }
}

public enum EquipmentFlag
{
    OK,
    DSQ,
    Warning,
    Advice
}
