/*
 * Callback shape for a failure, given only which operation failed.
 */
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFactory
{  
    public delegate void TOnChannelFailure(ComFailTypes reason);
}
