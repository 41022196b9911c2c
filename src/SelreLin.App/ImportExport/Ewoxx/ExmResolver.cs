/*
 * Wraps one outgoing message together with a task that the sender completes, and raises Resolved
 * at most once, with the error text or null on success.
 */
using SelreLin.Servers.Types;

namespace SelreLin.App.ImportExport.Ewoxx;

/// <summary>One EXM request and its response; Resolved tells once whether it went through.</summary>
public class ExmResolver(ExmMessage message)
{
    private readonly TaskCompletionSource<ExmResponse> _response = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private int _resolved;

    public event EventHandler<ResolvedEventArgs>? Resolved;

    public ExmMessage Message { get; } = message;
    public Task<ExmResponse> Response => _response.Task;

    internal void SetResponse(ExmResponse response)
    {
        // IsOk == false faults the task with ApiException; any other value completes it. Only the
        // first outcome set sticks.
        if (response.IsOk == false)
            _response.TrySetException(new ApiException(response.ErrorDescription ?? "Error"));
        else
            _response.TrySetResult(response);
    }

    internal void SetError(Exception error) => _response.TrySetException(error);

    public void Resolve()
    {
        if (Interlocked.Exchange(ref _resolved, 1) == 1)
            return;
        // A task that has not finished yet or was cancelled has no exception, so it reports "No
        // response".
        var error = Response.IsCompletedSuccessfully ? null : Response.Exception?.InnerException?.Message ?? "No response";
        Resolved?.Invoke(this, new ResolvedEventArgs(error));
    }

    public class ResolvedEventArgs(string? error) : EventArgs
    {
        public string? Error { get; } = error;
    }
}

public class ExmMessageEventArgs(ExmResolver resolver) : EventArgs
{
    public ExmResolver Resolver { get; } = resolver;
}
