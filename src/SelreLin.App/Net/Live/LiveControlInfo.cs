/*
 * Holds the state for controlling the live display: a manual message, an automatic event message
 * with a timeout, stream list selections, cross-country lap data, wind data and a time-limited
 * highlight of one combined competitor. The On... methods turn events into localized text and
 * route it through SetMessage2. Because of that, they have no effect while auto live messages are
 * disabled in settings.
 */
using SelreLin.App.Properties;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Lib;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Net.Live;

[Serializable]
public class LiveControlInfo
{
    private readonly TimeSpan _defaultHighlightTime = TimeSpan.FromSeconds(30);
    
    private int? _highlightCombinedId;
    private DateTime? _highlightCombinedUntil;

    public Message Message1 { get; set; }
    public AutoClear<Message> Message2 { get; } = new();

    public bool MessageStreamOverlay { get; set; }

    public ClassVm[] StreamListClasses { get; set; } = [];
    public RoundVm StreamListRound { get; set; }

    public int[] CrossCountryClassIds { get; set; } = [];
    public int LapIndex { get; set; } = -1;

    public LiveWind WindData { get; set; }

    public void SetMessage1(string message)
    {
        Message1 = string.IsNullOrWhiteSpace(message) ? null : new Message(message);
    }

    public void SetMessage2(string message)
    {
        // With auto messages disabled, any pending automatic message is cleared and the new one is
        // dropped.
        if (!Settings.Default.EnableAutoLiveMessages)
        {
            Message2.Clear();
            return;
        }

        var msg = string.IsNullOrWhiteSpace(message) ? null : new Message(message);
        // A blank message still goes to SetValue, as null, with the configured timeout in seconds.
        Message2.SetValue(msg, TimeSpan.FromSeconds(Settings.Default.AutoLiveMessagesTimeout));
    }

    public int[] GetStreamListClassIds() => StreamListClasses.Select(x => x.Id).ToArray();

    public void HighlightCombinedCompetitor(int? id)
    {
        _highlightCombinedId = id;
        // Passing null clears the highlight; otherwise it lasts 30 seconds from now, measured in
        // UTC.
        _highlightCombinedUntil = id != null ? DateTime.UtcNow + _defaultHighlightTime : null;
    }

    public int? GetHighlightCombinedCompetitor()
    {
        var now = DateTime.UtcNow;
        // This is a lifted comparison: with no deadline set it is false and null is returned.
        // Highlighting at time t returns the id until just before t + 30 s.
        return now < _highlightCombinedUntil ? _highlightCombinedId : null;
    }

    public void OnGate(int? gate, string bib, string className)
    {
        SetMessage2(string.Format(R.Gate_Change.Get(), gate, bib, className));
    }

    public void OnDSQ(string bib, string reason)
    {
        // Trim drops the trailing space when the reason is empty.
        SetMessage2($"DSQ {R.Starter_Caption.Get().ToLower()} {bib} {reason}".Trim());
    }

    public void OnNPS(string bib, string reason)
    {
        SetMessage2($"NPS {R.Starter_Caption.Get().ToLower()} {bib} {reason}".Trim());
    }

    public void OnCoachRequest(int gate, string bib)
    {
        SetMessage2(string.Format(R.Event_AskTrainer.Get(), gate, bib));
    }

    public void OnRoundEnded(TimeOnly time)
    {
        SetMessage2(string.Format(R.Event_RoundEnded.Get(), $"{time:HH:mm}"));
    }

    public class Message
    {
        public Message(string text)
        {
            Text = text;
            Time = DateTime.Now;
        }

        public string Text { get; set; }
        public DateTime? Time { get; set; }
    }
}
