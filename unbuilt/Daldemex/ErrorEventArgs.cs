/*
 * Event data pairing an error message with the TimyUsbDevice that reported it;
 * TimyUsbDevice.OnError fills both fields and then raises its Error event with this object.
 */
#region Using directives

using System;

#endregion

namespace Daldemex
{
    public class ErrorEventArgs : EventArgs
    {
		private string errorMessage;
        private TimyUsbDevice device;

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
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
