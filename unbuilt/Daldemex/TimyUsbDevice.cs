/*
 * Wraps a native USB device interface: it holds pointers to native I/O, descriptor, reader and
 * writer objects and reports activity through managed events. StartWriting allocates and
 * constructs the native writer, binds it to the device chosen by deviceIndex, deviceList and
 * deviceGuid, then creates two send queues and starts a task running OnWriteThread. The Send
 * overloads only put strings or byte arrays on those queues. Each On method wraps its data in the
 * matching EventArgs, sets Device to this instance, and raises the event. Dispose goes through
 * ReleaseResources to Close.
 */
#region Using directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

#endregion

namespace Daldemex
{
    public partial class TimyUsbDevice : IDisposable
    {
        /// <summary>
        /// Raw native objects; writer is allocated with Module1.@new and constructed in place by
        /// StartWriting.
        /// </summary>
        private unsafe CUsbIo* usbIo;
        private unsafe _USB_DEVICE_DESCRIPTOR* deviceDescriptor;
        private unsafe TimyUsbDeviceReader* reader;
        private unsafe CUsbIoWriter* writer;
        /// <summary>
        /// StopWriting calls Cancel on this, so it must be set before StopWriting runs or a
        /// NullReferenceException follows.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private Task readTask;
        private Task writeTask;
        private Queue<string> sendQueue;
        private Queue<byte[]> sendBytesQueue;
        /// <summary>
        /// Set to true only after the writer has bound successfully and both queues exist.
        /// </summary>
        private bool allowSend;
        private string lastSent;
        private byte[] lastBytesSent;
        private DateTime lastSentTimestamp;
        private int deviceIndex;
        /// <summary>
        /// Together with deviceIndex, these are passed to Bind to select which device the writer
        /// attaches to.
        /// </summary>
        private unsafe void* deviceList;
        private unsafe _GUID* deviceGuid;
        private string rawBuffer;
        public int Id;
        public object Tag;

        public event EventHandler<DeviceNeedsToBeDisconnectedEventArgs> DeviceNeedsToBeDisconnected;

        public event EventHandler<BytesReceivedEventArgs> BytesReceived;

        public event EventHandler<DataReceivedEventArgs> RawReceived;

        public event EventHandler<DataReceivedEventArgs> LineReceived;

        public event EventHandler<DeviceChangedEventArgs> DeviceDisconnected;

        public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler<StringSentEventArgs> StringSent;

        private void StopReading()
        {
        }

        private unsafe void StartWriting()
        {
            // Raw memory is allocated first and the writer is constructed in it; if construction
            // throws, the memory is freed and the exception rethrown, so it is not leaked.
            CUsbIoWriter* memory = (CUsbIoWriter*)Module1.@new(272UL);
            try
            {
                this.writer = memory != null ? Module1.CUsbIoWriter_Construct(memory) : null;
            }
            catch
            {
                Module1.delete(memory);
                throw;
            }
            // Any nonzero return counts as failure; throwing here leaves the queues uncreated and
            // allowSend false.
            if (Module1.CUsbIoPipe_Bind((CUsbIoPipe*)this.writer, this.deviceIndex, 1, this.deviceList, this.deviceGuid, true) != 0U)
            {
                throw new Exception("writer->Bind() failed.");
            }
            this.sendQueue = new Queue<string>();
            this.sendBytesQueue = new Queue<byte[]>();
            this.allowSend = true;
            // The task is created and then started separately, after the queues and allowSend are
            // already in place for it.
            this.writeTask = new Task(() =>
            {
                this.OnWriteThread();
            });
            this.writeTask.Start();
            // Keeps this object reachable up to this point, so it cannot be collected while the
            // native calls above are still using its fields.
            GC.KeepAlive(this);
        }

        private void StopWriting()
        {
            // The write task is not awaited; after the reference is dropped, it may still be
            // running when this method returns.
            this.cancellationTokenSource.Cancel();
            this.writeTask = (Task)null;
        }

        private void OnTimyNeedsToBeDisconnected()
        {
			DeviceNeedsToBeDisconnectedEventArgs eventArgs = new DeviceNeedsToBeDisconnectedEventArgs();
			eventArgs.Device = this;
			this.DeviceNeedsToBeDisconnected?
				.Invoke(this, eventArgs);
        }

        private unsafe void OnBytesReceived(sbyte* chars, int bytesRead, string str)
        {
            // The array always has length bytesRead; when chars is null it stays zero-filled, and
            // a negative count throws OverflowException here.
            byte[] dataBytes = new byte[bytesRead];
            if (chars != null && bytesRead > 0)
            {
                Marshal.Copy(new IntPtr(chars), dataBytes, 0, bytesRead);
            }
            BytesReceivedEventArgs eventArgs = new BytesReceivedEventArgs();
            eventArgs.Data = dataBytes;
            eventArgs.Device = this;
            eventArgs.Text = str;
            this.BytesReceived?.Invoke((object)this, eventArgs);
        }

        private void OnRawReceived(string data)
        {
										DataReceivedEventArgs eventArgs = new DataReceivedEventArgs();
										eventArgs.Data = data;
										eventArgs.Device = this;
										// Copying the handler to a local means a subscriber that
										// leaves between the null check and the call cannot cause
										// a null reference.
										EventHandler<DataReceivedEventArgs> rawReceived = this.RawReceived;
										rawReceived?.Invoke(this, eventArgs);
        }


        private void OnLineReceived(string data)
        {
            DataReceivedEventArgs eventArgs = new DataReceivedEventArgs();
            eventArgs.Data = data;
            eventArgs.Device = this;
			EventHandler<DataReceivedEventArgs> lineReceived = this.LineReceived;
					lineReceived?.Invoke(this, eventArgs);
        }

        private void OnDeviceDisconnected()
        {
            DeviceChangedEventArgs eventArgs = new DeviceChangedEventArgs();
            // Always false here, because this path only reports disconnection.
            eventArgs.Connected = false;
            eventArgs.Device = this;
			EventHandler<DeviceChangedEventArgs> deviceDisconnected = this.DeviceDisconnected;
					deviceDisconnected?.Invoke(this, eventArgs);
        }

        private void OnError(string errorMessage)
        {
										ErrorEventArgs eventArgs = new ErrorEventArgs();
										eventArgs.ErrorMessage = errorMessage;
										eventArgs.Device = this;
										EventHandler<ErrorEventArgs> error = this.Error;
										error?.Invoke(this, eventArgs);
        }

        private void OnStringSent(string data)
        {
            StringSentEventArgs eventArgs = new StringSentEventArgs();
            eventArgs.Data = data;
            eventArgs.Device = this;
			EventHandler<StringSentEventArgs> stringSent = this.StringSent;
					stringSent?.Invoke(this, eventArgs);
        }

        private void ReleaseResources()
        {
            this.Close();
        }

        /// <summary>
        /// Requires StartWriting to have run first, since the queues are created there; before
        /// that, this throws NullReferenceException.
        /// </summary>
        public void Send(byte[] bytes)
        {
            this.sendBytesQueue.Enqueue(bytes);
            GC.KeepAlive(this);
        }

        public void Send(string command)
        {
            this.sendQueue.Enqueue(command);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// With disposing false, as on a finalizer path, nothing is released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Once resources are released, finalization is no longer needed, so it is suppressed.
            GC.SuppressFinalize((object)this);
            GC.KeepAlive(this);
        }
    }
}
