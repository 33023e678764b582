/*
 * Drives the first FTDI device through the FTD2XX_NET library. OpenConnection opens device index 0
 * and starts a background reader thread that polls for incoming bytes and raises OnRxReceived on
 * that thread. Transmit writes on the caller's thread and raises OnTxComplete or a Transmit
 * failure there. CloseConnection stops the reader, waits for it and then closes the device.
 * Interface members are implemented explicitly, so apart from IsFlashing they are reachable only
 * through an IDeviceCommunicator reference.
 */
using System;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using FTD2XX_NET;

namespace DeviceCommunicator.DeviceFtdiUSB
{
    public class DeviceFtdiUsb : IDeviceCommunicator
    {
        private const String       USB_PORT_NAME                = "USB";
        /// <summary>
        /// Largest chunk taken per read: if 3000 bytes wait, the reader takes 1024, then 1024, then
        /// 952 on successive passes without sleeping between them.
        /// </summary>
        private const Int32        READ_BUFFER_MAX_SIZE         = 1024;
        /// <summary>
        /// Pause after a pass that read nothing, so an idle reader doesn't poll continuously.
        /// </summary>
        private const Int32        READ_POLL_MILLISECONDS       = 10;

        private FTDI               ftdi_device = new FTDI();
        private Boolean            is_open;
        private Thread             rx_thread;
        /// <summary>
        /// Volatile because the reader thread polls it while CloseConnection clears it from another
        /// thread.
        /// </summary>
        private volatile Boolean   rx_thread_running;

        private EventHandler<TOnTxCompleteArgs>     on_tx_complete;
        private EventHandler<TOnRxReceivedArgs>     on_rx_received;
        private EventHandler<TOnChannelFailureArgs> on_channel_failure;
        private EventHandler<TOnChannelClosedArgs>  on_channel_closed;

        bool IDeviceCommunicator.IsOpen => is_open;

        string IDeviceCommunicator.Port => USB_PORT_NAME;

        bool IDeviceCommunicator.Present
        {
            get
            {
                UInt32 device_count = 0;

                // True only when the library call succeeds and counts at least one FTDI device; a
                // failed call reads as absent.
                return ftdi_device.GetNumberOfDevices(ref device_count) == FTDI.FT_STATUS.FT_OK && device_count > 0;
            }
        }

        DeviceTypes IDeviceCommunicator.DeviceType => DeviceTypes.USB_FTDI;

        public Boolean IsFlashing { get; set; }

        event EventHandler<TOnTxCompleteArgs> IDeviceCommunicator.OnTxComplete { add => on_tx_complete += value;  remove => on_tx_complete -= value; }
        event EventHandler<TOnRxReceivedArgs> IDeviceCommunicator.OnRxReceived { add => on_rx_received += value; remove => on_rx_received -= value; }
        event EventHandler<TOnChannelFailureArgs> IDeviceCommunicator.OnChannelFailure { add => on_channel_failure += value; remove => on_channel_failure -= value; }
        event EventHandler<TOnChannelClosedArgs> IDeviceCommunicator.OnChannelClosed { add => on_channel_closed += value; remove => on_channel_closed -= value; }

        void IDeviceCommunicator.CloseConnection()
        {
            if (is_open)
            {
                // Clearing both flags first makes a repeated call do nothing and lets the reader's
                // loop end at its next check.
                is_open = false;
                rx_thread_running = false;

                //  A handler of the reader's events may close the channel on the reader's own thread.
                if (rx_thread != Thread.CurrentThread)
                {
                    rx_thread.Join();
                }

                // The device is closed only after the reader has finished, so no Read runs against
                // a closed device except when closing from the reader's own thread; the close
                // result picks which event fires.
                if (ftdi_device.Close() == FTDI.FT_STATUS.FT_OK)
                {
                    on_channel_closed?.Invoke(this, new TOnChannelClosedArgs(this));
                }
                else
                {
                    on_channel_failure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.CloseConnection));
                }
            }
        }

        /// <summary>
        /// These Notify methods let other code raise this channel's events with args it builds
        /// itself; they add no checks.
        /// </summary>
        void IDeviceCommunicator.NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            on_channel_closed?.Invoke(this, args);
        }

        void IDeviceCommunicator.NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            on_channel_failure?.Invoke(this, args);
        }

        void IDeviceCommunicator.NotifyRxReceived(TOnRxReceivedArgs args)
        {
            on_rx_received?.Invoke(this, args);
        }

        void IDeviceCommunicator.NotifyTxComplete(TOnTxCompleteArgs args)
        {
            on_tx_complete?.Invoke(this, args);
        }

        bool IDeviceCommunicator.OpenConnection()
        {
            // Reopening first closes the current session, which raises OnChannelClosed and stops
            // the old reader before a new one starts.
            if (is_open)
            {
                ((IDeviceCommunicator)this).CloseConnection();
            }

            // Always the first FTDI device by index; on failure is_open stays false, no thread
            // starts and false is returned.
            if (ftdi_device.OpenByIndex(0) == FTDI.FT_STATUS.FT_OK)
            {
                is_open = true;
                rx_thread_running = true;
                rx_thread = new Thread(ReadLoop) { IsBackground = true };
                rx_thread.Start();
            }

            return is_open;
        }

        void IDeviceCommunicator.Transmit(byte[] data)
        {
            if (is_open)
            {
                UInt32 bytes_written = 0;

                // Counts as sent only if the call succeeds and every byte was written; a short
                // write is reported as a Transmit failure. Without an open channel the data is
                // dropped with no event.
                if (ftdi_device.Write(data, data.Length, ref bytes_written) == FTDI.FT_STATUS.FT_OK && bytes_written == data.Length)
                {
                    on_tx_complete?.Invoke(this, new TOnTxCompleteArgs(this, data));
                }
                else
                {
                    on_channel_failure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.Transmit));
                }
            }
        }

        //  Reports the bytes that arrive until the channel closes or reading fails.
        private void ReadLoop()
        {
            Byte[] read_buffer = new Byte[READ_BUFFER_MAX_SIZE];
            UInt32 bytes_available = 0;
            UInt32 bytes_read = 0;

            while (rx_thread_running)
            {
                // Both calls must succeed; the short-circuit skips Read when the waiting byte
                // count can't be fetched.
                if (ftdi_device.GetRxBytesAvailable(ref bytes_available) != FTDI.FT_STATUS.FT_OK ||
                    ftdi_device.Read(read_buffer, Math.Min(bytes_available, READ_BUFFER_MAX_SIZE), ref bytes_read) != FTDI.FT_STATUS.FT_OK)
                {
                    // Ends the loop and reports one Receive failure; is_open stays true, so
                    // CloseConnection is still needed to close the device.
                    rx_thread_running = false;
                    on_channel_failure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.Receive));
                }
                else if (bytes_read > 0)
                {
                    // A fresh array of the exact length per event, because read_buffer is reused
                    // on the next pass.
                    Byte[] rx_buffer_actual = new Byte[bytes_read];
                    Array.Copy(read_buffer, rx_buffer_actual, bytes_read);
                    on_rx_received?.Invoke(this, new TOnRxReceivedArgs(this, rx_buffer_actual));
                }
                else
                {
                    Thread.Sleep(READ_POLL_MILLISECONDS);
                }
            }
        }
    }
}
