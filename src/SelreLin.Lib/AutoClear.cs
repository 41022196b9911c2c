namespace SelreLin.Lib;

/// <summary>A value that reads as default once its time is over.</summary>
public sealed class AutoClear<T>
{
    private readonly Lock _lock = new();
    private T? _value;
    private DateTime _until;

    public void SetValue(T? value, TimeSpan timeout)
    {
        lock (_lock)
            (_value, _until) = (value, DateTime.UtcNow + timeout);
    }

    public T? GetValue()
    {
        lock (_lock)
            return DateTime.UtcNow < _until ? _value : default;
    }

    /// <summary>
    /// A zero timeout makes the value read as default at once, because now is never before the
    /// stored end time.
    /// </summary>
    public void Clear() => SetValue(default, TimeSpan.Zero);
}
