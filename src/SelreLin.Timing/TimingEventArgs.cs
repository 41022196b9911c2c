/*
 * Defines the kinds of timing and the event payload that devices raise for each reading or error.
 * Every constructor chains to the parameterless one, so each instance records its local receive
 * time. The longer overloads add a reference time or a lap index to the common bib, tag and time
 * fields. Error, warning and message state is set afterwards through the Set methods.
 */
namespace SelreLin.Timing
{
    public enum TimingType
    {
        /// <summary>
        /// None is -1, so Finish starts at 0 and the rest follow in order.
        /// </summary>
        None = -1,
        Finish,
        Split,
        FinishOffset,
        SplitOrFinish,
        RunTime,
        SplitRunTime,
        Lap
    }

    public class TimingEventArgs : EventArgs
    {
        public TimingEventArgs()
        {
            ReceiveTime = DateTime.Now;
        }

        /// <summary>
        /// Used for failures: it carries no bib, tag or time, only the device, the type and the
        /// error flag.
        /// </summary>
        public TimingEventArgs(
            DateTime? eventTime,
            string device,
            TimingType type,
            bool hasError)
            : this()
        {
            EventTime = eventTime;
            Device = device;
            Type = type;
            HasError = hasError;
        }

        public TimingEventArgs(
            DateTime? eventTime,
            string device,
            string bib,
            string tag,
            TimeSpan? time,
            TimingType type)
            : this()
        {
            EventTime = eventTime;
            Device = device;
            Bib = bib;
            Tag = tag;
            Time = time;
            Type = type;
        }

        public TimingEventArgs(
            DateTime? eventTime,
            string device,
            string bib,
            string tag,
            TimeSpan? time,
            TimeOnly? referenceTime,
            TimingType type) : this (eventTime, device, bib, tag, time, type)
        {
            ReferenceTime = referenceTime;
        }

        public TimingEventArgs(
            DateTime? eventTime,
            string device,
            string bib,
            string tag,
            TimeSpan? time,
            TimingType type,
            int lapIndex) : this (eventTime, device, bib, tag, time, type)
        {
            LapIndex = lapIndex;
        }

        public DateTime ReceiveTime { get; }

        public DateTime? EventTime { get; }

        public string Device { get; }

        public string? Bib { get; }

        public string? Tag { get; }

        public TimeSpan? Time { get; }
        public TimeOnly? ReferenceTime { get; }

        public TimingType? Type { get; }
        /// <summary>
        /// Stays -1 unless the lap-index constructor supplies a value.
        /// </summary>
        public int LapIndex { get; } = -1;

        /// <summary>
        /// The only flag with a public setter, so callers can set it in an object initializer.
        /// </summary>
        public bool SuppressWarnings { get; set; }

        public bool HasError { get; private set; }
        public bool HasWarning { get; private set; }
        public string? Message { get; private set; }

        /// <summary>
        /// Each Set method overwrites Message. SetWarning and SetError only ever turn their flag
        /// on, so one instance can carry both flags along with the latest message.
        /// </summary>
        public void SetWarning(string message)
        {
            HasWarning = true;
            Message = message;
        }

        public void SetError(string message)
        {
            HasError = true;
            Message = message;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }
    }
}
