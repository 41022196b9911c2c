/*
 * Judge roles, with Unknown fixed at 255 and discipline names reusing earlier values.
 */
namespace SelreLin.Servers.Types;

public enum JudgeType
{
    Distance,

    StyleA,

    StyleB,

    StyleC,

    StyleD,

    StyleE,

    Speed,

    Landing,

    Wind,

    EquipmentControl,

    Measurements,

    TimestampSpeed,

    PhotoFinish,

    Unknown = 255,

    /// <summary>
    /// These aliases share values, so Telemark and StyleA cannot be told apart at runtime.
    /// </summary>
    Telemark = StyleA,
    Form = StyleB,
    Flight = StyleC,
    Outrun = StyleE,
    Video = Landing
}
