/*
 * Drives a serial timing unit through short text commands ending in '\r'. Start asks for the
 * running time, then a background task polls with '?' about once per second. HandleData parses
 * each received line: 'A' lines become timings stamped with the current reference time, 'G' lines
 * reset that reference time, and every non-empty line is answered with '+'. A handled line sets
 * the shared _dataEvent, so the polling loop sends its next request without waiting out the
 * interval. Start creates _dataEvent and _runTask and Stop tears them down, and the Running flag
 * controls the loop.
 */
using SelreLin.Net.Communication;
using SelreLin.Lib.Extensions;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Emit etr3
    /// </summary>
    [SerialConnectionMethod(1200, System.IO.Ports.Handshake.RequestToSendXOnXOff)]
    [TimingDevice("ETR3", TimingType.FinishOffset)]
    public class EmitEtr3 : TimingDevice
    {
        /// <summary>
        /// Raised by SetReferenceTime on every call, even when the value is unchanged or null.
        /// </summary>
        public event EventHandler<EventArgs> ReferenceTimeChanged;

        public TimeOnly? ReferenceTime { get; private set; }
        /// <summary>
        /// Milliseconds the polling loop waits for a reply before sending the next status request,
        /// and also its pause after a failed send.
        /// </summary>
        private const int RequestInterval = 1000;

        /// <summary>
        /// Upper bound applied by ReadLast, the largest count that fits the four-digit field of the
        /// request.
        /// </summary>
        public const int MaxMessageNumber = 9999;

        /// <summary>
        /// Set by HandleData when a reply was handled, so Run stops waiting early; Stop also sets
        /// it to release Run.
        /// </summary>
        private ManualResetEvent? _dataEvent;
        private Task? _runTask;

        public override void Initialize(TimingType type, IClient client)
        {
            base.Initialize(type, client);

            //Init reader
            var messageHandler = new ControlMessageHandler(client, '\r');
            messageHandler.Received += MessageHandler_Received;
        }

        public override void Start()
        {
            if (Running)
                return;

            _dataEvent = new ManualResetEvent(false);
            Client.Start();
            Running = true;

            try
            {
                RequestRunningTime();
            }
            catch
            {
                // Running is already true at this point, so Stop does shut the client down before
                // the exception is rethrown.
                Stop();
                throw;
            }

            // LongRunning asks the scheduler for a dedicated thread, because Run blocks in a loop
            // for the whole session.
            _runTask = new Task(Run, TaskCreationOptions.LongRunning);
            _runTask.Start();

            base.Start();
        }

        public override void Stop()
        {
            if (!Running)
                return;

            Client.Stop();
            // Cleared before the event is set, so Run sees the flag when it wakes and leaves its
            // loop; Wait then blocks until it has.
            Running = false;

            if (_runTask != null)
            {
                _dataEvent?.Set();
                _dataEvent?.Close();
                _runTask.Wait();
                _dataEvent = null;
                _runTask = null;
            }

            base.Stop();
        }

        public void SetReferenceTime(TimeOnly? time)
        {
            ReferenceTime = time;
            ReferenceTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Run()
        {
            while (Running)
            {
                try
                {
                    // Reset before sending, so a reply to an earlier request does not end this
                    // wait.
                    _dataEvent!.Reset();
                    SendRequest();

                    // Returns after RequestInterval, or sooner if HandleData sets the event.
                    _dataEvent!.WaitOne(RequestInterval);
                }
                catch
                {
                    // A failed send is retried after the same interval, not at once.
                    Thread.Sleep(RequestInterval);
                }
            }
        }

        private void MessageHandler_Received(object? sender, DataReceivedEventArgs e)
        {
            try
            {
                HandleData(e.Data);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Handle emit etr3 data");
            }
        }

        private void HandleData(string data)
        {
            if (data.Length == 0)
                return;

            var hasData = false;

            try
            {
                hasData = HandleMessage(data);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Handle ETR3 message {Data}", data);
            }

            // Every non-empty line is answered with '+', even one that failed to parse.
            SendForward();

            if (hasData)
                _dataEvent!.Set();
        }

        private bool HandleMessage(string data)
        {
            if (data == "+")
            {
                return true;
            }
            else if (data[0] == 'A')
            {
                try
                {
                    // Characters 3 to 8 hold the bib; spaces and leading zeros are removed, so '
                    // 0042' becomes '42' and an all-zero field becomes an empty string.
                    var bib = data[3..9].Trim().TrimStart('0');
                    var time = ParseTime(data);

                    ReceivedTiming(new TimingEventArgs(null, Name, bib, null, time, ReferenceTime, Type));

                    return true;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Handle ETR3 time {Data}", data);

                    // A failed 'A' line is reported as an error timing and returns false, so it
                    // does not end the poll wait early.
                    ReceivedTiming(new TimingEventArgs(null, Name, Type, true));
                }
            }
            else if (data[0] == 'G')
            {
                try
                {
                    var time = ParseTime(data);

                    // The reference time is the local clock minus the reported running time: at
                    // 10:15:00 with a running time of 5 minutes it becomes 10:10:00.
                    SetReferenceTime((DateTime.Now.Subtract(time)).ToTimeOnly());

                    return true;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Parse ETR3 time of arrangement {Data}", data);
                }
            }

            return false;
        }

        private static TimeSpan ParseTime(string data)
        {
            // Ten characters from index 9, split on ':' and '.', give minutes, seconds and
            // milliseconds, so '012:34.567' is 12 min 34.567 s.
            string[] s = data.Substring(9, 10).Split(':', '.');
            var t = new TimeSpan(0, 0, int.Parse(s[0]), int.Parse(s[1]), int.Parse(s[2]));

            // Minute counts above 760 become negative: '995:30.000' is 995.5 minutes, and
            // subtracting 1000 minutes gives -4 min 30 s.
            if (t.TotalMinutes > 760)
                return t - TimeSpan.FromMinutes(1000);

            return t;
        }

        /// <summary>
        /// Request running time of emit
        /// </summary>
        public void RequestRunningTime()
        {
            Client.Send("T\r");
        }

        /// <summary>
        /// Read last number of messages
        /// </summary>
        /// <param name="numMessages"></param>
        public void ReadLast(int numMessages)
        {
            if (numMessages > MaxMessageNumber)
                numMessages = MaxMessageNumber;

            // The count is clamped and zero-padded to four digits: 42 sends '!-0042\r'.
            Client.Send("!-" + numMessages.ToString().PadLeft(4, '0') + "\r");
        }

        /// <summary>
        /// Read all messages
        /// </summary>
        public void ReadAll()
        {
            ReadLast(MaxMessageNumber);
        }

        /// <summary>
        /// Send forward request
        /// </summary>
        private void SendForward()
        {
            Client.Send("+\r");
        }

        /// <summary>
        /// Send status request
        /// </summary>
        private void SendRequest()
        {
            Client.Send("?\r");
        }
    }
}
