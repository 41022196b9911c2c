/*
 * Immutable change notification that carries either full Data or a Delta with its Hash and
 * PreviousHash. LiveTicker sends the delta whenever Delta is non-empty.
 */
namespace SelreLin.Live.Types;

public class LiveDataChangedEventArgs : EventArgs
{
    public LiveDataChangedEventArgs(string? data, string? delta, string? hash, string? previousHash)
    {
        Data = data;
        Delta = delta;
        Hash = hash;
        PreviousHash = previousHash;
    }

    public string? Data { get; }
    public string? Delta { get; }
    public string? Hash { get; }
    public string? PreviousHash { get; }
}
