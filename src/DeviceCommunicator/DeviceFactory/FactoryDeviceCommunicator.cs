/*
 * Chooses and returns a communication channel. The two USB channels are built once, when the class
 * is first used, and shared by every factory and caller, so handlers subscribed on them accumulate
 * across calls. An RS232 channel is built anew on each request. Auto resolves to the first
 * transport that reports itself present.
 */
using DeviceCommunicator.AbstractDeviceCommnunicator;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFtdiUSB;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceRS232;
using DeviceCommunicator.DeviceSeggerUSB;


namespace DeviceCommunicator.DeviceFactory
{
    public class FactoryDeviceCommunicator : AbstractFlasherCommunicator
    {
        private static IDeviceCommunicator seggerUSB;
        private static IDeviceCommunicator ftdiUsb;

        static FactoryDeviceCommunicator()
        {
            seggerUSB = new DeviceSeggerUsb();
            ftdiUsb = new DeviceFtdiUsb();
        }

        /// <summary>
        /// Checks Segger USB first, then FTDI USB; if neither reports a device, it falls back to
        /// RS232 without checking any serial port.
        /// </summary>
        public DeviceTypes GetAutoDeviceType()
        {
            DeviceTypes type;

            if (seggerUSB.Present)
            {
                type = DeviceTypes.USB_Segger;
            }
            else if(ftdiUsb.Present)
            {
                type = DeviceTypes.USB_FTDI;
            }
            else
            {
                type = DeviceTypes.RS232;
            }

            return type;
        }

        public override IDeviceCommunicator GetDeviceType(string Rs232PortName = "", DeviceTypes Type = DeviceTypes.Auto)
        {
            if (Type == DeviceTypes.Auto)
            {
                Type = this.GetAutoDeviceType();
            }

            IDeviceCommunicator device;

            switch (Type)
            {
                case DeviceTypes.USB_Segger:
                    device = seggerUSB;
                    break;
                case DeviceTypes.USB_FTDI:
                    device = ftdiUsb;
                    break;
                // Covers RS232 and any value outside the enum; only this branch uses the port
                // name.
                default:
                    device = new DeviceRs232(Rs232PortName);
                    break;
            }

            return device;
        }
    }
}
