/*
 * Event data for received bytes and the channel that got them; the array is stored as given, not
 * copied.
 */
using System;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{  
    public class TOnRxReceivedArgs : EventArgs
    {
        public IDeviceCommunicator OwnerChannel { get; private set; }
        public Byte[]              Data { get; private set; }

        public TOnRxReceivedArgs(IDeviceCommunicator owner_channel, Byte[] _data)
        {
            OwnerChannel = owner_channel;
            Data = _data;
        }
    }
}
