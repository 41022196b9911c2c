/*
 * Judge roles with fixed numeric codes, which JudgeAlert writes out; Unknown is 255.
 */
namespace SelreLin.Servers.Types;

public enum JudgeType
{
    Distance = 0,
    StyleA = 1,
    StyleB = 2,
    StyleC = 3,
    StyleD = 4,
    StyleE = 5,
    Speed = 6,
    Landing = 7,
    Wind = 8,
    EquipmentControl = 9,
    Measurements = 10,
    TimestampSpeed = 11,
    PhotoFinish = 12,
    Unknown = byte.MaxValue
}
