/*
 * Event data for a channel failure: the channel that failed and which operation failed, close,
 * transmit or receive. Both values are fixed at construction.
 */
using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{  
    public class TOnChannelFailureArgs : EventArgs
    {
        public IDeviceCommunicator OwnerChannel   { get; private set; }
        public ComFailTypes        Reason         { get; private set; }

        public TOnChannelFailureArgs(IDeviceCommunicator owner_channel, ComFailTypes _reason)
        {
            OwnerChannel = owner_channel;
            Reason = _reason;
        }
    }
}
