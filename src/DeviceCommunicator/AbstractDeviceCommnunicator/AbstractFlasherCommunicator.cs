/*
 * Base for factories returning an IDeviceCommunicator for a port name and device type, Auto by
 * default.
 */
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceInterface;

namespace DeviceCommunicator.AbstractDeviceCommnunicator
{

    public abstract class AbstractFlasherCommunicator
    {
        public abstract IDeviceCommunicator GetDeviceType(string Rs232PortName = "", DeviceTypes Type = DeviceTypes.Auto);
    }
}
