//  Stand-in for the .NET API of SEGGER's USB-Bulk driver and the "USB Control Panel" device behind it,
//  neither of which can be had here.  Only the members DeviceCommunicator calls.
//  The devices plugged in come from the environment variable USBBULK_DEVICES, read at each call:
//  comma-separated vendor:product ids in hex, e.g. 1D26:0002.  An opened device is a loopback:
//  what WriteTimed takes comes back through ReadTimed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Segger
{
    public class UsbBulkDevice : IDisposable
    {
        private static readonly List<String> allowed_device_items = new List<String>();

        private readonly Int32       device_id;
        private readonly Queue<Byte> rx_queue = new Queue<Byte>();

        public Boolean IsOpened { get; private set; }

        public static Int32 DeviceCount => GetAvailableDeviceList().Count;

        public UsbBulkDevice(Int32 device_id)
        {
            this.device_id = device_id;
            IsOpened = GetAvailableDeviceList().Contains(device_id);
        }

        public static void AddAllowedDeviceItem(ushort vendor_id, ushort product_id)
        {
            lock (allowed_device_items)
            {
                allowed_device_items.Add(String.Format("{0:X4}:{1:X4}", vendor_id, product_id));
            }
        }

        //  Device ids are the positions of the allowed devices in USBBULK_DEVICES.
        public static List<Int32> GetAvailableDeviceList()
        {
            List<Int32> device_id_list = new List<Int32>();
            String[] plugged_devices = (Environment.GetEnvironmentVariable("USBBULK_DEVICES") ?? "").Split(',');

            lock (allowed_device_items)
            {
                for (Int32 i = 0; i < plugged_devices.Length; i++)
                {
                    if (allowed_device_items.Contains(plugged_devices[i].Trim().ToUpperInvariant()))
                    {
                        device_id_list.Add(i);
                    }
                }
            }

            return device_id_list;
        }

        private Boolean Usable => IsOpened && GetAvailableDeviceList().Contains(device_id);

        public void FlushRx()
        {
            lock (rx_queue)
            {
                rx_queue.Clear();
            }
        }

        //  Waits up to timeout_ms for bytes; 0 when none came, -1 when closed or unplugged by then.
        public Int32 ReadTimed(Byte[] buffer, Int32 timeout_ms)
        {
            lock (rx_queue)
            {
                if (rx_queue.Count == 0)
                {
                    Monitor.Wait(rx_queue, timeout_ms);
                }

                if (!Usable)
                {
                    return -1;
                }

                Int32 bytes_read = 0;

                while (bytes_read < buffer.Length && rx_queue.Count > 0)
                {
                    buffer[bytes_read++] = rx_queue.Dequeue();
                }

                return bytes_read;
            }
        }

        public Int32 WriteTimed(Byte[] data, Int32 timeout_ms)
        {
            lock (rx_queue)
            {
                if (!Usable)
                {
                    return -1;
                }

                foreach (Byte value in data)
                {
                    rx_queue.Enqueue(value);
                }

                Monitor.PulseAll(rx_queue);

                return data.Length;
            }
        }

        public void Close()
        {
            lock (rx_queue)
            {
                IsOpened = false;
                rx_queue.Clear();
                Monitor.PulseAll(rx_queue);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
