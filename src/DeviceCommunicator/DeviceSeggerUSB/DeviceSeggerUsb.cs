/*
 * Channel for a USB bulk device reached through the Segger UsbBulkDevice library. OpenConnection
 * opens the first device the library lists, flushes its input and starts two workers:
 * SeggerUsbTxThread sends queued data and SeggerUsbRxThread reads, and both report back through
 * this object's Notify methods, which raise its events. Transmit only queues bytes.
 * CloseConnection asks both workers to stop, waits for each and then closes the device; the
 * finalizer calls it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Segger;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    public class DeviceSeggerUsb : IDeviceCommunicator
    {
        private const string       ADVANCED_USB_SERIAL_NO       = "AE000001";                
        private const ushort       ADVANCED_VENDOR_ID           = 7462;
        private const ushort       ADVANCED_PRODUCT_ID          = 0x0002;
        private const uint         ADVANCED_VID_PID             = (uint)ADVANCED_VENDOR_ID << 16 | ADVANCED_PRODUCT_ID;   //  489029634 decimal integral value.  USB\VID_1D26&PID_0002
        private const string       ADVANCED_DESCRIPTION         = "USB Control Panel";
        private const string       USB_PORT_NAME                = "USB";

        private UsbBulkDevice      usb_device;
        private int                advanced_device_id;
        /// <summary>
        /// Guards CloseConnection against re-entry, such as an OnChannelClosed handler that closes
        /// again, and makes Transmit refuse data while a close is under way.
        /// </summary>
        private bool               channel_is_closing;
        private SeggerUsbTxThread  tx_thread;
        private SeggerUsbRxThread  rx_thread;

        public event EventHandler<TOnTxCompleteArgs>   OnTxComplete;
        public event EventHandler<TOnRxReceivedArgs>   OnRxReceived;
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        public event EventHandler<TOnChannelClosedArgs>  OnChannelClosed;
        
        public Boolean IsFlashing { get; set; }

        public DeviceSeggerUsb()
        {
            IsOpen = false;
            channel_is_closing = false;

            // Adds this vendor and product ID pair through UsbBulkDevice's static
            // AddAllowedDeviceItem before any device is looked up.
            UsbBulkDevice.AddAllowedDeviceItem(ADVANCED_VENDOR_ID, ADVANCED_PRODUCT_ID);
        }

        ~DeviceSeggerUsb()
        {
            CloseConnection();
        }

        //
        //  IDeviceCommunicator
        //
        public Boolean IsOpen { get; private set; }

        /// <summary>
        /// True when UsbBulkDevice reports at least one device; the factory's Auto choice asks this
        /// first.
        /// </summary>
        public Boolean Present => UsbBulkDevice.DeviceCount > 0;

        public String Port { get => USB_PORT_NAME; set { } }

        public DeviceTypes DeviceType => DeviceTypes.USB_Segger;

        public void CloseConnection()
        {
            if (!channel_is_closing)
            {
                channel_is_closing = true;

                if (tx_thread != null)
                {
                    // Terminate only requests cancellation. The loop polls ChannelClosed every 5
                    // ms, and both workers set it at the end of DoWork, so the wait doesn't depend
                    // on RunWorkerCompleted being delivered.
                    tx_thread.Terminate();

                    while (!tx_thread.ChannelClosed)
                    {
                        Thread.Sleep(5);
                    }

                    tx_thread = null;
                }

                // The reader stops only between reads, so this wait can last up to one timed read.
                if (rx_thread != null)
                {
                    rx_thread.Terminate();

                    while (!rx_thread.ChannelClosed)
                    {
                        Thread.Sleep(5);
                    }

                    rx_thread = null;
                }

                if (IsOpen)
                {
                    try
                    {
                        // IsOpen is cleared before the device is closed, so a close that throws
                        // still leaves the channel marked closed and raises a CloseConnection
                        // failure.
                        IsOpen = false;

                        if (usb_device.IsOpened)
                        {
                            usb_device.Close();
                            usb_device.Dispose();
                            usb_device = null;
                        }

                        OnChannelClosed?.Invoke(this, new TOnChannelClosedArgs(this));
                    }
                    catch
                    {
                        OnChannelFailure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.CloseConnection));
                    }
                }

                channel_is_closing = false;
            }
        }

        /// <summary>
        /// The workers' progress handlers call these, so for their reports the events fire on the
        /// synchronization context of the thread that called OpenConnection, or on a pool thread if
        /// it had none.
        /// </summary>
        public void NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            OnChannelClosed?.Invoke(this, args);
        }

        public void NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            OnChannelFailure?.Invoke(this, args);
        }

        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            OnTxComplete?.Invoke(this, args);
        }

        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            OnRxReceived?.Invoke(this, args);
        }

        public Boolean OpenConnection()
        {
            Boolean device_open = false;

            if (IsOpen)
            {
                CloseConnection();
            }

            // Returns false quietly when no device is listed or the UsbBulkDevice constructor
            // throws.
            if (FoundAEDevice(out advanced_device_id))
            {
                try
                {
                    usb_device = new UsbBulkDevice(advanced_device_id);
                }
                catch
                {
                    usb_device = null;
                }

                if (usb_device != null && usb_device.IsOpened)
                {
                    usb_device.FlushRx();

                    IsOpen = true;

                    device_open = true;

                    tx_thread = new SeggerUsbTxThread(this, usb_device);
                    rx_thread = new SeggerUsbRxThread(this, usb_device);

                    tx_thread.Start();
                    rx_thread.Start();
                }
            }

            return device_open;
        }

        public void Transmit(Byte[] write_buffer)
        {
            // Data is dropped without an event when the channel is closed, closing or its workers
            // are gone.
            if (IsOpen && !channel_is_closing)
            {
                if (tx_thread != null && rx_thread != null)
                {
                    // The reader's IsFlashing is refreshed only here, so a change to IsFlashing
                    // reaches the zero-read check at the next Transmit.
                    rx_thread.IsFlashing = IsFlashing;
                    tx_thread.Transmit(write_buffer);       
                }
            }
        }

        private Boolean FoundAEDevice(out Int32 first_available_device_id)
        {
            // Takes the first listed ID; a null or empty list returns false with the ID set to 0.
            List<Int32> avail_device_id_list = UsbBulkDevice.GetAvailableDeviceList();
            Boolean found_device = avail_device_id_list != null && avail_device_id_list.Count > 0;

            if (found_device)
            {
                first_available_device_id = avail_device_id_list.First();

                return found_device;
            }
            else
            {
                first_available_device_id = 0;

                return found_device;
            }
        }
    }
}
