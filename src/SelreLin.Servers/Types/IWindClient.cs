/*
 * Asynchronous wind client that raises ReceivedStatus events, reports its connection state,
 * converts times to timestamps, and creates, fetches or starts results by cid, round and bib.
 */
namespace SelreLin.Servers.Types;

public interface IWindClient
{
    public event EventHandler<WindStatusEventArgs>? ReceivedStatus;
    public bool IsConnected { get; }

    public long? ConvertToTimestamp(DateTime? time);

    /// <summary>
    /// The long time values match ConvertToTimestamp's output type.
    /// </summary>
    public Task<WindDataEventArgs?> CreateResultAsync(int cid, int kpoint, int hillSize, long? time1, long? time2, decimal? distance, string? round, string? bib);
    public Task<WindDataEventArgs?> GetResultAsync(int cid, string? round, string? bib);
    public Task<WindStatus?> StartAsync(bool abort, int cid, string? round, string? bib);
    public Task UpdateWindSpeedAsync(decimal speed);
}
