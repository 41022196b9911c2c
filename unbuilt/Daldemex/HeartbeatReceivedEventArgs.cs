/*
 * Event data for a heartbeat from a TimyUsbDevice, holding the device and the reported time.
 */
#region Using directives

using System;

#endregion

namespace Daldemex
{
    public class HeartbeatReceivedEventArgs : EventArgs
    {
        private TimyUsbDevice device;
		/// <summary>
		/// The time is kept as a plain string; nothing here checks its format or converts it.
		/// </summary>
		private string time;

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

        public string Time
        {
            get
            {
                return this.time;
            }
            set
            {
                this.time = value;
            }
        }
    }
}
