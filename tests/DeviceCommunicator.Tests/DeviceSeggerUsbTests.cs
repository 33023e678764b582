/*
 * Tests the SEGGER channel against UsbBulkDevice, which reads the plugged devices from
 * USBBULK_DEVICES on each call. It only lists ids added with AddAllowedDeviceItem. The constructor
 * plugs in both a SEGGER and an FTDI device, and Dispose unplugs both. The flashing test takes
 * over 20 s, because its timeouts are sized to the reader's empty-read limit.
 */
using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Xunit;

namespace DeviceCommunicator.Tests
{
    public class DeviceSeggerUsbTests : IDisposable
    {
        private readonly FactoryDeviceCommunicator factory = new FactoryDeviceCommunicator();
        private readonly IDeviceCommunicator       device;

        //  An FTDI device is plugged in too: Auto prefers the SEGGER device.
        public DeviceSeggerUsbTests()
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "1");
            // Device 0 is the only entry. The open test shows that this id is accepted and
            // "0403:6001" is not.
            Environment.SetEnvironmentVariable("USBBULK_DEVICES", "1D26:0002");
            device = factory.GetDeviceType("COM1", DeviceTypes.USB_Segger);
        }

        public void Dispose()
        {
            // Clears the flag that EmptyReadsFailReceiveOnlyWhileNotFlashing sets.
            device.IsFlashing = false;
            Environment.SetEnvironmentVariable("USBBULK_DEVICES", null);
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
        }

        [Fact]
        public void AutoPicksSeggerWhichEchoesTwoMessagesAndCloses()
        {
            // Auto must return the same instance and prefer SEGGER over FTDI.
            Assert.Same(device, factory.GetDeviceType("COM1"));
            Assert.Equal(DeviceTypes.USB_Segger, device.DeviceType);

            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                recorder.EchoesTwoMessagesAndCloses();
            }
        }

        [Fact]
        public void OpenFailsWithoutTheControlPanelDevice()
        {
            // The split gives one empty entry, which matches no allowed id.
            Environment.SetEnvironmentVariable("USBBULK_DEVICES", null);
            Assert.False(device.OpenConnection());

            Environment.SetEnvironmentVariable("USBBULK_DEVICES", "0403:6001");
            Assert.False(device.OpenConnection());
        }

        [Fact]
        public void UnpluggedWhileOpenFailsReceiveThenTransmit()
        {
            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                Assert.True(device.OpenConnection());

                // The next ReadTimed finds the device unusable and returns -1.
                Environment.SetEnvironmentVariable("USBBULK_DEVICES", null);
                Assert.True(recorder.WaitFor(() => recorder.Saw("failure Receive")));

                device.Transmit(new Byte[] { 1 });
                // Unlike the FTDI test, this one waits for the transmit failure.
                Assert.True(recorder.WaitFor(() => recorder.Saw("failure Transmit")));
            }
        }

        //  The reader reads for 500 ms at a time and fails after 20 empty reads in a row, unless flashing.
        [Fact]
        public void EmptyReadsFailReceiveOnlyWhileNotFlashing()
        {
            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                Assert.True(device.OpenConnection());

                device.IsFlashing = true;
                Assert.True(recorder.RoundTrip(new Byte[] { 1 }, "01"));
                // 11 s is longer than 20 empty reads × 500 ms = 10 s, so while flashing the limit
                // would have been passed with no failure.
                Assert.False(recorder.WaitFor(() => recorder.Saw("failure Receive"), 11000));

                device.IsFlashing = false;
                Assert.True(recorder.RoundTrip(new Byte[] { 2 }, "01-02"));
                // A window of 12 s lets 20 empty reads (10 s) pass after the echo, with 2 s to
                // spare.
                Assert.True(recorder.WaitFor(() => recorder.Saw("failure Receive"), 12000));
            }
        }
    }
}
