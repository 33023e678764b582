using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceRS232
{
    public class DeviceRs232 : IDeviceCommunicator
    {
        public DeviceRs232(String portName)
        {
        }


        public bool IsOpen => throw new NotSupportedException();

        public string Port => throw new NotSupportedException();

        public bool Present => throw new NotSupportedException();

        public DeviceTypes DeviceType => throw new NotSupportedException();

        public event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        public event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        public event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        public Boolean IsFlashing { get; set; }

        public void CloseConnection()
        {
            throw new NotSupportedException();
        }

        public void NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            throw new NotSupportedException();
        }

        public void NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            throw new NotSupportedException();
        }

        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            throw new NotSupportedException();
        }

        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            throw new NotSupportedException();
        }

        public bool OpenConnection()
        {
            throw new NotSupportedException();
        }

        public void Transmit(byte[] data)
        {
            throw new NotSupportedException();
        }
    }
}
