/*
 * Data types for start-lights traffic. RequestMessage carries one incoming action, chosen by which
 * of its properties is set. Message is the outgoing envelope; its optional sections (live patches,
 * views, config, control, status, info and sound) are filled only as needed. Receiver flags choose
 * the groups of clients a code or sound is meant for. Stage gives the light phase under several
 * alias names, and StageExtensions tests for the first two phases.
 */
using System.Text.Json.Serialization;

namespace SelreLin.Live.Types.StartLights;

    public class MessageEventArgs : EventArgs
    {
        public required Message Message { get; init; }
    }

    public class CoachRequestAcceptedEventArgs : EventArgs
    {
        public required int Gate { get; init; }
        public required string Bib { get; init; }
    }

    public class RequestMessage
    {
        public string? Password { get; init; }
        public Empty? Check { get; set; }
        public Empty? Login { get; set; }
        public Empty? Start { get; init; }
        public Empty? Stop { get; init; }
        public Config? Config { get; init; }
        public GateRequest? GateRequest { get; init; }
        public GateResponse? GateResponse { get; init; }

        /// <summary>
        /// The first non-null property in this order wins. For example, with both Start and Stop
        /// set, the result is "start". With none set, the result is "".
        /// </summary>
        public string GetAction()
        {
            if (Check is not null) { return "check"; }
            if (Login is not null) { return "login"; }
            if (Start is not null) { return "start"; }
            if (Stop is not null) { return "stop"; }
            if (Config is not null) { return "config"; }
            if (GateRequest is not null) { return "gate-request"; }
            if (GateResponse is not null) { return "gate-response"; }
            return "";
        }
    }

    /// <summary>
    /// Used as a marker: only whether the property is non-null matters.
    /// </summary>
    public class Empty { }

    public class GateRequest
    {
        public int Id { get; set; }
        public int Gate { get; set; }
    }

    public class GateResponse
    {
        public int Id { get; set; }
        public int Gate { get; set; }
        public bool Accept { get; set; }
    }

    public class Message
    {
        public Message()
        {
            
        }

        /// <summary>
        /// Sets only Code and Action, and every section stays null.
        /// </summary>
        public Message(ResponseCode code, string action)
        {
            Code = code;
            Action = action;
        }

        public ResponseCode? Code { get; set; }
        public Receiver? CodeReceivers { get; set; }
        public string? Action { get; set; }
        public LiveData? Live { get; set; }
        public Views? Views { get; set; }
        public Config? Config { get; set; }
        public Control? Control { get; set; }
        public Status? Status { get; set; }
        public Info? Info { get; set; }
        public Sound? Sound { get; set; }
    }

    /// <summary>
    /// Carries a patch set with the hash after applying it and the hash it applies on top of.
    /// </summary>
    public class LiveData
    {
        public required string Patches { get; init; }
        public required string Hash { get; init; }
        public required string PrevHash { get; init; }
    }

    public class Config
    {
        /// <summary>
        /// None is 0, so a new Config starts with both levels at None.
        /// </summary>
        public enum Level
        {
            None     = 0,
            Blocking = 1,
            Warn  = 2
        }

        public int Time1 { get; set; }
        public int Time2 { get; set; }
        public int Time3 { get; set; }
        public int Short1 { get; set; }
        public int Min2 { get; set; }
        public Level DataReady { get; set; }
        public Level WindCorridor { get; set; }

        /// <summary>
        /// Copies all seven settings one by one. A property added to Config must also be added
        /// here, or it will not be copied.
        /// </summary>
        public void CopyFrom(Config config)
        {
            Time1 = config.Time1;
            Time2 = config.Time2;
            Time3 = config.Time3;
            Short1 = config.Short1;
            Min2 = config.Min2;
            DataReady = config.DataReady;
            WindCorridor = config.WindCorridor;
        }
    }

    public class Control
    {
        public bool CanStart { get; set; }
        public bool CanStop { get; set; }
        public bool CanToggleShort { get; set; }
        public bool CanScheduleStart { get; set; }
        public bool ShortStart { get; set; }
        public bool ScheduleStart { get; set; }
        public bool? DataReady { get; set; }
        public bool? WindReady { get; set; }
        public bool CoachRequest { get; set; }
        public bool NextMismatch { get; set; }
        public string? MismatchBib { get; set; }
    }

    public class Status
    {
        public Status(long time, Stage stage, int time1, int time2, int time3)
        {
            Time = time;
            Stage = stage;
            // Builds a new three-element array in argument order, for example (…, 60, 30, 10)
            // gives [60, 30, 10].
            Times = [time1, time2, time3];
        }

        public long Time { get; }
        public Stage Stage { get; }
        public int[] Times { get; }
    }

    public class Info
    {
        public long? StartTime { get; set; }
        public bool Started { get; set; }
        public string? Bib { get; set; }
        public int? Gate { get; set; }
        public decimal? Speed { get; set; }
        public decimal? Distance { get; set; }
        public decimal? Points { get; set; }
        public decimal? Rank { get; set; }

        public int? NextId { get; set; }
        public string? NextBib { get; set; }
        public int? NextGate { get; set; }
        public InfoJump[]? NextJumps { get; set; }

        public class InfoJump
        {
            public required int Id { get; init; }
            public required string Bib { get; init; }
            public required string Lastname { get; init; }
            public required int? Gate { get; init; }
            public required int? JuryGate { get; init; }
            public required int? GateRequest { get; init; }
            public required bool Last { get; init; }
        }
    }

    public class Views
    {
        public class ControlOptions
        {
            public bool ShowInfo { get; set; }
        }

        public class GateOptions
        {
            public bool ShowInfo { get; set; }
            public bool ShowCountdown { get; set; }
            public bool ShowClock { get; set; }
        }

        public class ViewOptions
        {
            public bool ShowCurrent { get; set; }
            public bool ShowNext { get; set; }
            public bool ShowInfo { get; set; }
            public bool ShowCountdown { get; set; }
            public bool ShowClock { get; set; }
        }

        /// <summary>
        /// Every section starts as an object, so a new Views has no null option groups.
        /// </summary>
        public ControlOptions ViewControl { get; set; } = new();
        public GateOptions ViewGate { get; set; } = new();
        public ViewOptions View1 { get; set; } = new();
        public ViewOptions View2 { get; set; } = new();
        public ViewOptions View3 { get; set; } = new();
    }

    public class Sound
    {
        /// <summary>
        /// When no receivers are given, the sound goes to All, meaning Info, Control and Gates.
        /// </summary>
        public Sound(int id, Receiver receivers = Receiver.All)
        {
            Id = id;
            Receivers = receivers;
        }

        public int Id { get; }
        public Receiver Receivers { get; }
    }

    /// <summary>
    /// All is 7, which is Info | Control | Gates (1 + 2 + 4). NotificationAudio (8) is outside All
    /// and must be combined on purpose, for example All | NotificationAudio is 15.
    /// </summary>
    [Flags]
    public enum Receiver
    {
        Info = 1,
        Control = 2,
        Gates = 4,
        All = 7,
        NotificationAudio = 8
    }

    public enum ResponseCode
    {
        Ok = 0,
        ServerError = 1,
        AuthorizationFailed = 2,
        PreconditionFailed = 10,
        OperationFailed = 11,
        OperationCanceled = 12,
        Pending = 13
    };

    /// <summary>
    /// Aliases share numeric values, so Intro, Inactive and Paused compare as equal, as do Prepare
    /// and Red, and Followup and Yellow.
    /// </summary>
    public enum Stage
    {
        Paused = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Inactive = Paused,
        Intro = Paused,
        Prepare = Red,
        Followup = Yellow
    }

public static class StageExtensions
{
    /// <summary>
    /// Returns true for values 0 and 1. That includes the aliases Inactive, Intro and Prepare.
    /// </summary>
    public static bool IsPausedOrRed(this StartLights.Stage stage)
    {
        return stage == StartLights.Stage.Paused ||
                stage == StartLights.Stage.Red;
    }
}
