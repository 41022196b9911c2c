using System.Text;

namespace SelreLin.Net.Communication;

/// <summary>
/// Frames the text of a client into messages. Without <paramref name="end"/> every control character but TAB ends a message;
/// with it only that one does and other control characters are dropped. With <paramref name="start"/> a message is all that
/// stands between start and end, control characters kept.
/// </summary>
public class ControlMessageHandler
{
    private readonly char? _end;
    private readonly char? _start;
    private readonly StringBuilder _buffer = new();
    private bool _inside;

    public ControlMessageHandler(IClient client, char? end = null, char? start = null)
    {
        _end = end;
        _start = start;
        client.DataReceived += Client_DataReceived;
    }

    public event EventHandler<DataReceivedEventArgs>? Received;

    private void Client_DataReceived(object? sender, DataReceivedEventArgs e)
    {
        // Serialises data events from different threads. Received is raised while the lock is
        // held.
        lock (_buffer)
        {
            foreach (var c in e.Data)
                Handle(c);
        }
    }

    private void Handle(char c)
    {
        if (_start != null)
        {
            if (c == _start)
            {
                // A new start character drops any unfinished message.
                _buffer.Clear();
                _inside = true;
            }
            else if (c == _end || (_end == null && IsSeparator(c)))
            {
                // An end character outside a message is ignored.
                if (_inside)
                    Flush();
                _inside = false;
            }
            else if (_inside)
            {
                _buffer.Append(c);
            }
        }
        else if (c == _end || (_end == null && IsSeparator(c)))
        {
            Flush();
        }
        else if (!IsSeparator(c))
        {
            _buffer.Append(c);
        }
    }

    private static bool IsSeparator(char c) => char.IsControl(c) && c != '\t';

    private void Flush()
    {
        // Empty messages are never raised, so "\r\n" yields nothing extra.
        if (_buffer.Length == 0)
            return;

        var data = _buffer.ToString();
        _buffer.Clear();
        Received?.Invoke(this, new DataReceivedEventArgs(data));
    }
}
