/*
 * Carries one piece of received text together with the TimyUsbDevice it came from, for event
 * handlers; OnRawReceived and OnLineReceived in TimyUsbDevice both fill it, with Device set to
 * themselves.
 */
#region Using directives

using System;

#endregion

namespace Daldemex
{
    public class DataReceivedEventArgs : EventArgs
    {
		private string data;
        private TimyUsbDevice device;

        public string Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        public TimyUsbDevice Device
        {
            get
            {
                return this.device;
            }
            set
            {
                this.device = value;
            }
        }
    }
}
