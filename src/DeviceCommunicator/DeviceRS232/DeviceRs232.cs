/*
 * Serial-port channel built on System.IO.Ports.SerialPort. Each OpenConnection creates a new
 * SerialPort for the stored name, with the class defaults for every other setting, hooks
 * DataReceived and opens it; incoming bytes are then raised as OnRxReceived on the thread
 * SerialPort uses for that event. Transmit writes synchronously and raises OnTxComplete or a
 * Transmit failure on the caller's thread.
 */
using System;
using System.IO.Ports;
using System.Linq;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceRS232
{
    public class DeviceRs232 : IDeviceCommunicator
    {
        private String     port_name;
        private SerialPort serial_port;

        public DeviceRs232(String portName)
        {
            port_name = portName;
        }


        /// <summary>
        /// False before the first successful open and after a failed one, since a failed open sets
        /// serial_port back to null.
        /// </summary>
        public bool IsOpen => serial_port != null && serial_port.IsOpen;

        public string Port => port_name;

        /// <summary>
        /// Matches the name exactly against the ports the system lists; it doesn't test whether the
        /// port can be opened.
        /// </summary>
        public bool Present => SerialPort.GetPortNames().Contains(port_name);

        public DeviceTypes DeviceType => DeviceTypes.RS232;

        public event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        public event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        public event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        public Boolean IsFlashing { get; set; }

        public void CloseConnection()
        {
            // Does nothing when not open; a Close that throws is reported as a CloseConnection
            // failure instead of propagating.
            if (IsOpen)
            {
                try
                {
                    serial_port.Close();

                    OnChannelClosed?.Invoke(this, new TOnChannelClosedArgs(this));
                }
                catch
                {
                    OnChannelFailure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.CloseConnection));
                }
            }
        }

        public void NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            OnChannelClosed?.Invoke(this, args);
        }

        public void NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            OnChannelFailure?.Invoke(this, args);
        }

        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            OnRxReceived?.Invoke(this, args);
        }

        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            OnTxComplete?.Invoke(this, args);
        }

        public bool OpenConnection()
        {
            if (IsOpen)
            {
                // An open port is closed first, raising OnChannelClosed, before a new SerialPort
                // replaces it.
                CloseConnection();
            }

            try
            {
                serial_port = new SerialPort(port_name);
                serial_port.DataReceived += DataReceived;
                serial_port.Open();
            }
            catch
            {
                // Any failure to create or open leaves no port, so the method returns false and
                // raises nothing.
                serial_port = null;
            }

            return IsOpen;
        }

        public void Transmit(byte[] data)
        {
            if (IsOpen)
            {
                try
                {
                    serial_port.Write(data, 0, data.Length);
                }
                catch
                {
                    // Write exceptions become a Transmit failure and skip OnTxComplete.
                    OnChannelFailure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.Transmit));
                    return;
                }

                OnTxComplete?.Invoke(this, new TOnTxCompleteArgs(this, data));
            }
        }

        private void DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = (SerialPort)sender;
            Byte[] read_buffer;

            try
            {
                // BytesToRead is taken when the event fires; if Read returns fewer, say 5 of 8,
                // the array shrinks to 5 before it is raised, and an empty result raises nothing.
                read_buffer = new Byte[port.BytesToRead];
                Array.Resize(ref read_buffer, port.Read(read_buffer, 0, read_buffer.Length));
            }
            catch
            {
                // Errors once the port has closed are dropped silently; only errors on a
                // still-open port are reported.
                if (port.IsOpen)
                {
                    OnChannelFailure?.Invoke(this, new TOnChannelFailureArgs(this, ComFailTypes.Receive));
                }

                return;
            }

            if (read_buffer.Length > 0)
            {
                OnRxReceived?.Invoke(this, new TOnRxReceivedArgs(this, read_buffer));
            }
        }
    }
}
