/*
 * Event data for a closed channel, carrying only the channel that closed so shared handlers can
 * tell channels apart.
 */
using System;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{  
    public class TOnChannelClosedArgs : EventArgs
    {
        public IDeviceCommunicator OwnerChannel { get; private set; }

        public TOnChannelClosedArgs(IDeviceCommunicator owner_channel)
        {
            OwnerChannel = owner_channel;
        }
    }
}
