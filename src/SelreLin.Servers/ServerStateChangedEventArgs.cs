/*
 * Holds whether a server is running after a state change.
 */
namespace SelreLin.Servers;

public class ServerStateChangedEventArgs
{
    public ServerStateChangedEventArgs(bool running)
    {
        Running = running;
    }

    public bool Running { get; }
}
