/*
 * Wraps one polled wind status; WindClient passes null when a poll fails.
 */
namespace SelreLin.Servers.Types;

public class WindStatusEventArgs : EventArgs
{
    public WindStatusEventArgs(WindStatus? status)
    {
        Status = status;
    }

    public WindStatus? Status { get; set; }
}
