/*
 * Awaits a task or disposes an object and logs any exception it throws through Serilog, so the
 * exception never reaches the caller.
 */
using Serilog;

namespace SelreLin.Lib;

public static class SafeExtensions
{
    /// <summary>Waits for the task to end, ignoring its failure or cancellation.</summary>
    public static async Task WaitSafelyAsync(this Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e)
        {
            // Cancellation also ends up here, as an OperationCanceledException, and is logged at
            // verbose level only.
            Log.Verbose(e, "Wait safely");
        }
    }

    public static void TryDispose(this IDisposable disposable)
    {
        try
        {
            disposable.Dispose();
        }
        catch (Exception e)
        {
            // Dispose failures are logged as warnings and not rethrown.
            Log.Warning(e, "Dispose");
        }
    }
}
