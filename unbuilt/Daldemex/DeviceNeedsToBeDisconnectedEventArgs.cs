/*
 * Event data naming the TimyUsbDevice that asks its owner to disconnect it; Device is its only
 * content.
 */
#region Using directives

using System;

#endregion

namespace Daldemex
{
    public class DeviceNeedsToBeDisconnectedEventArgs : EventArgs
    {
        private TimyUsbDevice device;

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
