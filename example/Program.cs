//  Usage: dotnet run --project example -- RS232_PORT [Auto|USB_Segger|USB_FTDI|RS232] [HEX_BYTE ...]
using System;
using System.Linq;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;

// With no arguments the port is an empty string and the type is Auto.
String port = args.Length > 0 ? args[0] : "";
// The third argument of Enum.Parse ignores case, so "usb_ftdi" matches USB_FTDI. An unknown name
// throws ArgumentException and ends the program.
DeviceTypes type = args.Length > 1 ? Enum.Parse<DeviceTypes>(args[1], true) : DeviceTypes.Auto;
// Each remaining argument is read as hex, for example "0A" gives 10 and "ff" gives 255; "1FF"
// throws OverflowException.
Byte[] data = args.Skip(2).Select(value => Convert.ToByte(value, 16)).ToArray();

IDeviceCommunicator device = new FactoryDeviceCommunicator().GetDeviceType(port, type);

// The handlers are attached before the channel opens, so no event is missed. BitConverter gives
// "01-0A", which is printed as "01 0A".
device.OnTxComplete += (sender, e) => Console.WriteLine("transmitted: " + BitConverter.ToString(e.Data).Replace('-', ' '));
device.OnRxReceived += (sender, e) => Console.WriteLine("received: " + BitConverter.ToString(e.Data).Replace('-', ' '));
device.OnChannelFailure += (sender, e) => Console.WriteLine("failure: " + e.Reason);
device.OnChannelClosed += (sender, e) => Console.WriteLine("closed");

if (!device.OpenConnection())
{
    Console.WriteLine($"cannot open the {device.DeviceType} channel on {device.Port}");
    return 1;
}

Console.WriteLine($"opened the {device.DeviceType} channel on {device.Port}");
device.Transmit(data);
// Leaves a second for the echo to raise OnRxReceived before the close.
Thread.Sleep(1000);
device.CloseConnection();
return 0;
