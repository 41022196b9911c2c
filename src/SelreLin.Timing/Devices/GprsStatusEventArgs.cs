/*
 * Takes the event time from a status message: only an argument with code '&' sets EventTime,
 * parsed from an invariant 'yyyy-MM-dd HH:mm:ss' value. If no such argument parses, EventTime
 * keeps the default DateTime value, and when there are several, the last valid one wins.
 */
using SelreLin.Net.Communication.Emit;
using System.Globalization;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Event args for emitag gprs status message
    /// </summary>
    public class GprsStatusEventArgs : EventArgs
    {
        public GprsStatusEventArgs(EmitMessage message)
        {
            foreach (var arg in message.Args)
            {
                try
                {
                    if (arg.Length == 0)
                        continue;

                    var code = arg[0];
                    var value = arg[1..];

                    Parse(code, value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Parse GPRS message");
                }
            }
        }

        private void Parse(char code, string value)
        {
            // Any other code assigns EventTime back to itself, which leaves it unchanged.
            EventTime = code switch
            {
                '&' => ParseDate(value),
                _ => EventTime,
            };
        }

        private DateTime ParseDate(string value)
        {
            return DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Emit time
        /// </summary>
        public DateTime EventTime { get; private set; }
    }
}
