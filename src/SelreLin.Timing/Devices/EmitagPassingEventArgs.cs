/*
 * Reads one passing message into nullable properties. Each argument is a one-character code
 * followed by its value, and Parse routes the value to the matching property. Fields whose code is
 * absent stay null. A parse failure is logged for that argument alone, so the other arguments are
 * still read.
 */
using SelreLin.Net.Communication.Emit;

namespace SelreLin.Timing.Devices
{
    public class EmitagPassingEventArgs : EventArgs
    {
        public EmitagPassingEventArgs(EmitMessage message)
        {
            foreach (var arg in message.Args)
            {
                try
                {
                    // Empty arguments carry no code and are skipped.
                    if (arg.Length == 0)
                        continue;

                    var code = arg[0];
                    // A single-character argument gives an empty value.
                    var value = arg[1..];

                    Parse(code, value);
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Parse emittag message {Message}", message);
                }
            }
        }

        private void Parse(char code, string value)
        {
            switch (code)
            {
                case 'N':
                    TagNumber = value;
                    break;
                case 'Y':
                    SerialNumber = value;
                    break;
                case 'M':
                    MessageNumber = int.Parse(value);
                    break;
                case 'C':
                    Postcode = value;
                    break;
                case 'E':
                    Time = ParseTime(value);
                    break;
                case 'T':
                    ElapsedTime = ParseTime(value);
                    break;
                case 'O':
                    RadioTransmissions = int.Parse(value);
                    break;
                case 'z':
                    EventTime = ParseDate(value);
                    break;
                // Unknown codes are ignored; a repeated code overwrites the earlier value.
                default:
                    break;
            }
        }

        private TimeSpan ParseTime(string value)
        {
            // Splits on '.' and then on ':' to get hours, minutes, seconds and milliseconds:
            // '12:34:56.789' gives 12 h 34 min 56 s 789 ms.
            var s1 = value.Split('.');
            var s2 = s1[0].Split(':');

            return new TimeSpan(0, int.Parse(s2[0]), int.Parse(s2[1]), int.Parse(s2[2]), int.Parse(s1[1]));
        }

        private DateTime ParseDate(string value)
        {
            // Throws FormatException for any other layout, and the constructor catches and logs
            // it.
            return DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tag number
        /// </summary>
        public string? TagNumber { get; private set; }

        /// <summary>
        /// Serial number
        /// </summary>
        public string? SerialNumber { get; private set; }

        /// <summary>
        /// Message number
        /// </summary>
        public int? MessageNumber { get; private set; }

        /// <summary>
        /// Value of the 'C' argument.
        /// </summary>
        public string? Postcode { get; private set; }

        /// <summary>
        /// Emittag time
        /// </summary>
        public TimeSpan? Time { get; private set; }

        /// <summary>
        /// Elapsed time to previous passing
        /// </summary>
        public TimeSpan? ElapsedTime { get; private set; }

        /// <summary>
        /// Emittag timestamp
        /// </summary>
        public DateTime? EventTime { get; private set; }

        /// <summary>
        /// Number of data radio transmissions
        /// </summary>
        public int? RadioTransmissions { get; private set; }
    }
}
