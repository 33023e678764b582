/*
 * Event data for bytes that were sent and the channel that sent them; the array is held as given,
 * not copied.
 */
using System;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{  
    public class TOnTxCompleteArgs : EventArgs
    {
        public IDeviceCommunicator OwnerChannel   { get; private set; }
        public Byte[]              Data  { get; private set; }

        public TOnTxCompleteArgs(IDeviceCommunicator owner_channel, Byte[] _data)
        {
            OwnerChannel = owner_channel;
            Data = _data;
        }
    }
}
