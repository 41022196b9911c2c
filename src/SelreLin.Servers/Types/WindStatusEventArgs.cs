/*
 * Wraps a whole WindStatus so it can be passed to event handlers.
 */
namespace SelreLin.Servers.Types
{
    public class WindStatusEventArgs(WindStatus status) : EventArgs
    {
        public WindStatus Status { get; set; } = status;
    }
}
