/*
 * Base for servers that track whether they run: subclasses call OnStarted and OnStopped, which set
 * Running and raise StateChanged, and on stopping then raise Stopped.
 */
namespace SelreLin.Servers;

public abstract class ServerBase
{
    public bool Running { get; protected set; }

    /// <summary>Raised whenever the server stops, also by itself (failure, lost device).</summary>
    public event EventHandler? Stopped;

    public event EventHandler<ServerStateChangedEventArgs>? StateChanged;

    public virtual void Stop()
    {
    }

    /// <summary>
    /// The async form runs the synchronous Stop on the thread pool.
    /// </summary>
    public virtual Task StopAsync() => Task.Run(Stop);

    protected void OnStarted()
    {
        Running = true;
        StateChanged?.Invoke(this, new ServerStateChangedEventArgs(true));
    }

    protected void OnStopped()
    {
        Running = false;
        StateChanged?.Invoke(this, new ServerStateChangedEventArgs(false));
        Stopped?.Invoke(this, EventArgs.Empty);
    }
}
