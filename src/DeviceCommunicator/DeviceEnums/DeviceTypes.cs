/*
 * Transports a channel can use; Auto lets the factory pick one.
 */
namespace DeviceCommunicator.DeviceEnums
{
    public enum DeviceTypes
    {
        Auto,
        USB_Segger,
        USB_FTDI,
        RS232
    }
}
