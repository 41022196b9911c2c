using System.Reflection;
using SelreLin.Net.Communication;

namespace SelreLin.Timing;

/// <summary>
/// Timing device: gets its name and default type from <see cref="TimingDeviceAttribute"/>, talks through <see cref="Client"/>
/// and reports times through <see cref="OnTiming"/>.
/// </summary>
public abstract class TimingDevice
{
    /// <summary>Key of the custom property holding the time from which stored times are read.</summary>
    public const string DataStartTime = nameof(DataStartTime);

    protected TimingDevice()
    {
        var attribute = GetType().GetCustomAttribute<TimingDeviceAttribute>();
        Name = attribute?.Name ?? GetType().Name;
        Type = attribute?.DefaultType ?? TimingType.None;
    }

    public event EventHandler? StatusChanged;

    public event EventHandler<TimingEventArgs>? OnTiming;

    public string Name { get; }

    public TimingType Type { get; private set; }

    public IClient Client { get; private set; } = null!;

    public bool Running { get; protected set; }

    public virtual void Initialize(TimingType type, IClient client)
    {
        Type = type;
        Client = client;
    }

    public virtual void Start() => StatusChanged?.Invoke(this, EventArgs.Empty);

    public virtual void Stop() => StatusChanged?.Invoke(this, EventArgs.Empty);

    protected void ReceivedTiming(TimingEventArgs e) => OnTiming?.Invoke(this, e);
}
