/*
 * Tests the FTDI channel against the FTDI class, whose device count comes from FTD2XX_DEVICES on
 * each call. Each test gets a new instance, so the constructor sets the environment and builds an
 * FTDI channel for COM1. Dispose clears the variable again. Because tests run one at a time, no
 * two tests change the environment at once.
 */
using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Xunit;

namespace DeviceCommunicator.Tests
{
    public class DeviceFtdiUsbTests : IDisposable
    {
        private readonly FactoryDeviceCommunicator factory = new FactoryDeviceCommunicator();
        private readonly IDeviceCommunicator       device;

        public DeviceFtdiUsbTests()
        {
            // Lists no SEGGER device, so Auto cannot pick one.
            Environment.SetEnvironmentVariable("USBBULK_DEVICES", null);
            // One FTDI device is plugged in, at index 0.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "1");
            device = factory.GetDeviceType("COM1", DeviceTypes.USB_FTDI);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
        }

        [Fact]
        public void AutoPicksFtdiWhichEchoesTwoMessagesAndCloses()
        {
            // Auto on the same port must return the very same instance.
            Assert.Same(device, factory.GetDeviceType("COM1"));
            Assert.Equal(DeviceTypes.USB_FTDI, device.DeviceType);

            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                recorder.EchoesTwoMessagesAndCloses();
            }
        }

        [Fact]
        public void UnpluggedWhileOpenFailsReceiveThenTransmit()
        {
            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                Assert.True(device.OpenConnection());

                // From now on the FTDI calls see no usable device and return FT_DEVICE_NOT_OPENED.
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "0");
                // The receive failure comes on another thread, so the test waits for it.
                Assert.True(recorder.WaitFor(() => recorder.Saw("failure Receive")));

                device.Transmit(new Byte[] { 1 });
                // This is checked with no wait, so the failure must be recorded by the time
                // Transmit returns.
                Assert.True(recorder.Saw("failure Transmit"));
            }
        }

        [Fact]
        public void WithoutUsbDevicesOpenFailsAndAutoPicksRs232OnThePort()
        {
            // GetNumberOfDevices now reports 0.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);

            Assert.False(device.OpenConnection());

            // The port is COM7 and no USB device is listed, so Auto must give an RS232 channel on
            // COM7.
            IDeviceCommunicator auto = factory.GetDeviceType("COM7");
            Assert.Equal(DeviceTypes.RS232, auto.DeviceType);
            Assert.Equal("COM7", auto.Port);
        }
    }
}
