using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFtdiUSB
{
    public class DeviceFtdiUsb : IDeviceCommunicator
    {
        bool IDeviceCommunicator.IsOpen => throw new NotSupportedException();

        string IDeviceCommunicator.Port => throw new NotSupportedException();

        bool IDeviceCommunicator.Present => throw new NotSupportedException("");

        DeviceTypes IDeviceCommunicator.DeviceType => throw new NotSupportedException();

        public Boolean IsFlashing { get; set; }

        event EventHandler<TOnTxCompleteArgs> IDeviceCommunicator.OnTxComplete { add => throw new NotSupportedException();  remove => throw new NotSupportedException(); }
        event EventHandler<TOnRxReceivedArgs> IDeviceCommunicator.OnRxReceived { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
        event EventHandler<TOnChannelFailureArgs> IDeviceCommunicator.OnChannelFailure { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
        event EventHandler<TOnChannelClosedArgs> IDeviceCommunicator.OnChannelClosed { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }

        void IDeviceCommunicator.CloseConnection()
        {
            throw new NotSupportedException();
        }

        void IDeviceCommunicator.NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            throw new NotSupportedException();
        }

        void IDeviceCommunicator.NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            throw new NotSupportedException();
        }

        void IDeviceCommunicator.NotifyRxReceived(TOnRxReceivedArgs args)
        {
            throw new NotSupportedException();
        }

        void IDeviceCommunicator.NotifyTxComplete(TOnTxCompleteArgs args)
        {
            throw new NotSupportedException();
        }

        bool IDeviceCommunicator.OpenConnection()
        {
            throw new NotSupportedException();
        }

        void IDeviceCommunicator.Transmit(byte[] data)
        {
            throw new NotSupportedException();
        }
    }
}
