/*
 * Event data telling whether a TimyUsbDevice is connected; OnDeviceDisconnected in TimyUsbDevice
 * fills it with Connected set to false and Device set to itself.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Daldemex
{
    public class DeviceChangedEventArgs : EventArgs
    {
		private bool connected;
        private TimyUsbDevice device;

        public bool Connected
        {
            // MarshalAs U1 makes this bool cross into native code as a single byte instead of the
            // default four-byte form.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.connected;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.connected = value;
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
