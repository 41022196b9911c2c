using SelreLin.Net.Communication;
using SelreLin.Net.Communication.Emit;
using System.Globalization;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Emit station
    /// </summary>
    public class EmitDevice : TimingDevice
    {
        public override void Initialize(TimingType type, IClient client)
        {
            base.Initialize(type, client);

            //Init reader
            var messageHandler = new ControlMessageHandler(client);
            messageHandler.Received += MessageHandler_ReceivedData;
        }

        public override void Start()
        {
            if (Running)
                return;

            Client.Start();
            Running = true;

            base.Start();
        }

        public override void Stop()
        {
            if (!Running)
                return;

            Client.Stop();
            Running = false;

            base.Stop();
        }

        private void MessageHandler_ReceivedData(object? sender, DataReceivedEventArgs e)
        {
            try
            {
                ParseData(new EmitMessage(e.Data));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Handle emit data");
            }
        }

        private void ParseData(EmitMessage message)
        {
            if (message.Codes.Contains('E') && message.Codes.Contains('N'))
            {
                try
                {
                    var pi = new EmitagPassingEventArgs(message);
                    ReceivedTiming(new TimingEventArgs(null, Name, null, pi.TagNumber, pi.Time, Type));
                }
                catch
                {
                    ReceivedTiming(new TimingEventArgs(null, Name, Type, true));

                    throw;
                }
            }
        }

        #region Commands

        /// <summary>
        /// Set clock
        /// </summary>
        /// <param name="time">Time to set</param>
        public void SetClock(TimeOnly time)
        {
            var cmd = "/SC" + time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            SendCommand(cmd);
        }

        /// <summary>
        /// Set clock on first passing
        /// </summary>
        /// <param name="time">Time offset to set</param>
        public void SetClockOnPulse(TimeSpan time)
        {
            var cmd = "/SCP" + time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            SendCommand(cmd);
        }

        /// <summary>
        /// Set unite
        /// </summary>
        /// <param name="code">New unit code</param>
        public void SetCode(int code)
        {
            var cmd = "/SU" + code.ToString();
            SendCommand(cmd);
        }

        /// <summary>
        /// Spool internal memory
        /// </summary>
        public void SpoolAll()
        {
            SendCommand("/QD");
        }

        /// <summary>
        /// Spool internal memory of today
        /// </summary>
        public void SpoolToday()
        {
            SendCommand("/QM");
        }

        /// <summary>
        /// Spool messages from message number
        /// </summary>
        /// <param name="messageNumber">Start message number</param>
        public void SpoolFrom(int messageNumber)
        {
            SendCommand("/QF" + messageNumber.ToString());
        }

        /// <summary>
        /// Spool message with message number
        /// </summary>
        /// <param name="messageNumber">Message number</param>
        public void SpoolMessage(int messageNumber)
        {
            SendCommand("/QC" + messageNumber.ToString());
        }

        /// <summary>
        /// Clear memory
        /// </summary>
        public void ClearMemory()
        {
            SendCommand("/CL");
        }

        /// <summary>
        /// Forece status message
        /// </summary>
        public void ForceStatus()
        {
            SendCommand("/ST");
        }

        private void SendCommand(string cmd)
        {
            Client.Send($"{cmd}\r\n");
        }

        #endregion Commands
    }
}
