namespace SelreLin.Lib;

/// <summary>Collects added items and hands all that came in since the last call, in order, to the handler on a background task.</summary>
public sealed class AutoItemBuffer<T> : IAsyncDisposable
{
    private readonly List<T> _items = [];
    private readonly Func<T[], Task> _handler;
    private readonly CancelableRunner _runner;

    public AutoItemBuffer(Func<T[], Task> handler)
    {
        _handler = handler;
        _runner = new CancelableRunner(FlushAsync, TimeSpan.Zero);
    }

    public void Add(T item)
    {
        lock (_items)
            _items.Add(item);
        _runner.Set();
    }

    private Task FlushAsync()
    {
        T[] items;
        lock (_items)
        {
            items = [.. _items];
            _items.Clear();
        }

        return items.Length == 0 ? Task.CompletedTask : _handler(items);
    }

    public ValueTask DisposeAsync() => _runner.DisposeAsync();
}
