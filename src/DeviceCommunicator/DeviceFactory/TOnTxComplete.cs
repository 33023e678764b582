/*
 * Callback shape for sent bytes, together with the sending channel.
 */
using System;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{   
    public delegate void TOnTxComplete(IDeviceCommunicator owner_channel, Byte[] data);
}
