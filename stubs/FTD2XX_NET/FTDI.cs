//  Stand-in for the .NET API of FTDI's D2XX driver (class FTD2XX_NET.FTDI) and the device behind it,
//  neither of which can be had here.  Only the members DeviceFtdiUsb calls.
//  How many FTDI devices are plugged in comes from the environment variable FTD2XX_DEVICES, read at each
//  call (unset or 0 = none).  An opened device is a loopback: what Write takes comes back through Read;
//  once closed or unplugged its calls return an error status.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        /// <summary>
        /// Only three statuses are defined here; the driver's FT_STATUS has more members, so
        /// numeric values need not match it.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        private readonly Queue<Byte> rx_queue = new Queue<Byte>();
        private Int64                opened_index = -1;

        private static UInt32 PluggedDeviceCount
        {
            get
            {
                UInt32 device_count;

                return UInt32.TryParse(Environment.GetEnvironmentVariable("FTD2XX_DEVICES"), out device_count) ? device_count : 0;
            }
        }

        private Boolean Usable => opened_index >= 0 && opened_index < PluggedDeviceCount;

        public FT_STATUS GetNumberOfDevices(ref UInt32 device_count)
        {
            device_count = PluggedDeviceCount;

            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(UInt32 index)
        {
            lock (rx_queue)
            {
                if (index >= PluggedDeviceCount)
                {
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                }

                opened_index = index;
                rx_queue.Clear();

                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Close()
        {
            lock (rx_queue)
            {
                if (opened_index < 0)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }

                opened_index = -1;

                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Write(Byte[] data, Int32 bytes_to_write, ref UInt32 bytes_written)
        {
            lock (rx_queue)
            {
                if (!Usable)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }

                for (bytes_written = 0; bytes_written < bytes_to_write; bytes_written++)
                {
                    rx_queue.Enqueue(data[bytes_written]);
                }

                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS GetRxBytesAvailable(ref UInt32 bytes_available)
        {
            lock (rx_queue)
            {
                if (!Usable)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }

                bytes_available = (UInt32)rx_queue.Count;

                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Read(Byte[] buffer, UInt32 bytes_to_read, ref UInt32 bytes_read)
        {
            lock (rx_queue)
            {
                if (!Usable)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }

                for (bytes_read = 0; bytes_read < bytes_to_read && rx_queue.Count > 0; bytes_read++)
                {
                    buffer[bytes_read] = rx_queue.Dequeue();
                }

                return FT_STATUS.FT_OK;
            }
        }
    }
}
