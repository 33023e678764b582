/*
 * Callback shape for received bytes, together with the receiving channel.
 */
using System;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{   
    public delegate void TOnRxReceived(IDeviceCommunicator owner_channel, Byte[] data);
}
