/*
 * Polls a GPRS client on a background task and turns the returned messages into status events and
 * timings. The first round asks for status only. Each status or passing moves _currentTime forward
 * to the latest event time, and later rounds request everything from that time on. Passings are
 * reported only after at least one status message has arrived. If a round ends with no known time,
 * the device stops itself. _receiveLock serialises message handling, because RequestFrom is public
 * and can run alongside the loop.
 */
using SelreLin.Net.Communication;
using SelreLin.Net.Communication.Emit;
using System.Globalization;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Emit ets1 station with gprs
    /// </summary>
    [GprsConnectionMethod("emittiming.cloudapp.net"), TimingDevice("ETS1 GPRS", TimingType.Split, TimingType.Finish)]
    public class EmitEts1Gprs : TimingDevice
    {
        /// <summary>
        /// Throws InvalidOperationException when the assigned client is not a GprsClient.
        /// </summary>
        private GprsClient GprsClient => Client as GprsClient ?? throw new InvalidOperationException();
        public event EventHandler<GprsStatusEventArgs>? ReceivedStatus;

        /// <summary>
        /// Pause in milliseconds between polling rounds; it can be set only during initialisation.
        /// </summary>
        public int RequestInterval { get; init; } = 3000;

        /// <summary>
        /// Passed to every GprsClient.Get call that the loop makes.
        /// </summary>
        private readonly TimeSpan _receiveTimeout = TimeSpan.FromMinutes(5);
        private readonly object _receiveLock = new();

        private Task? _runTask;
        private AutoResetEvent? _stopEvent;

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const int MaxMessages = 1000;

        /// <summary>
        /// Latest event time seen in any status or passing. It is null until the first one arrives
        /// and then serves as the start of each later request.
        /// </summary>
        private DateTime? _currentTime;
        /// <summary>
        /// Counts the status messages received; passings are dropped while it is zero.
        /// </summary>
        private int _statusReceived;

        public override void Start()
        {
            if (Running)
                return;

            Client.Start();
            Running = true;

            _stopEvent = new AutoResetEvent(false);

            _runTask = new Task(Run, TaskCreationOptions.LongRunning);
            _runTask.Start();

            base.Start();
        }

        public override void Stop()
        {
            if (!Running)
                return;

            Client.Stop();
            Running = false;

            if (_runTask != null)
            {
                _stopEvent?.Set();
                _runTask.Wait(1000);
                _runTask = null;
                _stopEvent = null;
            }

            base.Stop();
        }

        private void Run()
        {
            // Reset at the start of each run, so a restart begins again with a status request.
            _currentTime = null;
            _statusReceived = 0;

            while (Running)
            {
                try
                {
                    try
                    {
                        if (!_currentTime.HasValue)
                        {
                            RequestStatus();
                        }
                        else
                        {
                            RequestFrom(_currentTime.Value, null, _receiveTimeout);
                        }
                    }
                    catch (Exception ex) //not stopped
                    {
                        Serilog.Log.Error(ex, "Receive ets1 gprs");
                    }

                    // With no known time there is nothing to request from, so the device stops
                    // itself.
                    if (!_currentTime.HasValue)
                        Stop();

                    // True when Stop signals the event, or when Stop has already set it to null;
                    // either case ends the loop. Otherwise it waits RequestInterval and polls
                    // again.
                    if (_stopEvent?.WaitOne(RequestInterval) ?? true)
                        break;
                }
                catch //stopped
                {
                    if (Running)
                        Thread.Sleep(1000);
                }
            }
        }

        public void RequestFrom(DateTime fromTime, string? filterTag, TimeSpan timeout)
        {
            var time = fromTime.ToString(DateFormat, CultureInfo.InvariantCulture);
            Get("time=" + time, filterTag, timeout);
        }

        private void Get(string query, string? filterTag, TimeSpan timeout)
        {
            var messages = GprsClient.Get(query, timeout);

            // Only the newest 1000 messages are handled; earlier ones in the same reply are
            // dropped.
            messages = messages.TakeLast(MaxMessages).ToArray();

            foreach (var message in messages)
                HandleMessage(message, filterTag);
        }

        private void RequestStatus()
        {
            Get("time=9999-01-01 01:01:01", null, _receiveTimeout);
        }

        private void HandleMessage(EmitMessage message, string? filterTag)
        {
            lock (_receiveLock)
            {
                try
                {
                    if (message.Codes.Contains('&'))
                    {
                        HandleStatus(new GprsStatusEventArgs(message));
                    }
                    else if (_statusReceived > 0 && message.Codes.Contains('E') && message.Codes.Contains('N'))
                    {
                        // Within one batch, passings that come before the first status message are
                        // ignored.
                        HandlePassing(new EmitagPassingEventArgs(message), filterTag);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Handle ets1 gprs message");
                    // A message that fails to parse is reported as an error timing, and the
                    // remaining messages in the batch are still handled.
                    ReceivedTiming(new TimingEventArgs(null, Name, Type, true));
                }
            }
        }

        private void HandleStatus(GprsStatusEventArgs args)
        {
            if (args.EventTime > _currentTime || !_currentTime.HasValue)
                _currentTime = args.EventTime;

            _statusReceived++;
            ReceivedStatus?.Invoke(this, args);
        }

        private void HandlePassing(EmitagPassingEventArgs args, string? filterTag)
        {
            // The start time also advances for passings that the tag filter rejects below, so the
            // next request starts from them as well.
            if (args.EventTime > _currentTime || !_currentTime.HasValue)
                _currentTime = args.EventTime;

            // With a non-empty filter, only passings for that tag are reported.
            if (!String.IsNullOrEmpty(filterTag) &&
                args.TagNumber != filterTag)
                return;

            ReceivedTiming(new TimingEventArgs(args.EventTime, Name, null, args.TagNumber, args.Time, Type));
        }
    }
}
