namespace SelreLin.Servers.Types;

public enum ExmMessageType
{
    KA = 0,
    REQ_ED,
    REQ_SL,
    REQ_HD,
    REQ_OFF,
    REQ_SCHED,
    RES_BULK,
    LP_BASEINFO,
    LP_CURRENT,
    LP_FINISHED,
    LP_SPEED,
    LP_DISTANCE,
    LP_FALL,
    LP_WIND,
    LP_JUDGEPOINTS,
    LP_IRM
}
