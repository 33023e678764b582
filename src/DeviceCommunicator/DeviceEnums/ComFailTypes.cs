/*
 * Names which channel operation failed: closing, sending or receiving.
 */
namespace DeviceCommunicator.DeviceEnums
{
    public enum ComFailTypes
    {
        CloseConnection,
        Transmit,
        Receive
    }
}
