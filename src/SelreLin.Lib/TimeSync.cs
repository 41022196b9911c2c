namespace SelreLin.Lib;

/// <summary>Maps local times to a remote clock (unix milliseconds), offset measured around one request.</summary>
public class TimeSync
{
    private long _sendTime;

    public long TimeOffset { get; private set; }
    public bool IsSynced { get; private set; }

    public void BeginSync() => _sendTime = Now();

    public void EndSync(long serverTime)
    {
        TimeOffset = serverTime - (_sendTime + Now()) / 2;
        IsSynced = true;
    }

    public long? ConvertToTimestamp(DateTime? time)
        => time is { } t ? new DateTimeOffset(t.ToUniversalTime()).ToUnixTimeMilliseconds() + TimeOffset : null;

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}
