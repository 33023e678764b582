/*
 * Callback shape for a closed channel; it takes no arguments.
 */
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.DeviceFactory
{
    public delegate void TOnChannelClosed();
}
