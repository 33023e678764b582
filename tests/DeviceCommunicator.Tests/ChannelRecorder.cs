using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Xunit;

//  The environment and the factory's USB channels are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceCommunicator.Tests
{
    //  Records a channel's events, which arrive on other threads, as "tx 01-02", "failure Receive", "closed";
    //  received bytes are joined in Received.  Dispose closes the channel, inside the test method:
    //  xunit waits for the channel's BackgroundWorkers to end before it leaves a test method.
    public sealed class ChannelRecorder : IDisposable
    {
        private readonly IDeviceCommunicator device;
        private readonly List<String>        events   = new List<String>();
        private readonly List<Byte>          received = new List<Byte>();

        public ChannelRecorder(IDeviceCommunicator device)
        {
            this.device = device;
            device.OnTxComplete += TxComplete;
            device.OnRxReceived += RxReceived;
            device.OnChannelFailure += ChannelFailure;
            device.OnChannelClosed += ChannelClosed;
        }

        public String Received
        {
            // Read under the events lock because Add appends received bytes under the same lock.
            get { lock (events) { return BitConverter.ToString(received.ToArray()); } }
        }

        public Boolean Saw(String name)
        {
            lock (events) { return events.Contains(name); }
        }

        public Boolean WaitFor(Func<Boolean> condition, Int32 timeout_ms = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();

            lock (events)
            {
                // The condition is tested while holding the lock that Add pulses under, so an
                // event between the test and the Wait is not missed.
                while (!condition())
                {
                    // The remaining time shrinks on each wake-up, e.g. with 3000 ms and 1200 ms
                    // gone, it waits at most 1800 ms.
                    Int32 left = timeout_ms - (Int32)watch.ElapsedMilliseconds;

                    if (left <= 0)
                    {
                        return false;
                    }

                    Monitor.Wait(events, left);
                }

                return true;
            }
        }

        //  Sends data and waits for its OnTxComplete and for the received bytes to become expected_received.
        public Boolean RoundTrip(Byte[] data, String expected_received)
        {
            device.Transmit(data);

            // Received is compared as a whole and never reset, so expected_received must include
            // the bytes of earlier round trips.
            return WaitFor(() => Saw("tx " + BitConverter.ToString(data)) && Received == expected_received);
        }

        //  Opens the channel, sends two messages, each after the previous one came back, and closes it without a failure.
        public void EchoesTwoMessagesAndCloses()
        {
            Assert.True(device.OpenConnection());
            Assert.True(RoundTrip(new Byte[] { 1, 2, 3 }, "01-02-03"));
            // The expected bytes include the first message's 01-02-03.
            Assert.True(RoundTrip(new Byte[] { 4, 5 }, "01-02-03-04-05"));

            device.CloseConnection();

            // This is asserted without waiting, so OnChannelClosed must be raised before
            // CloseConnection returns.
            Assert.True(Saw("closed"));
            Assert.False(device.IsOpen);
            // This waits 500 ms for a late failure event; false means none came.
            Assert.False(WaitFor(() => events.Exists(name => name.StartsWith("failure")), 500));
        }

        private void Add(String name, Byte[] data = null)
        {
            lock (events)
            {
                events.Add(name);

                if (data != null)
                {
                    received.AddRange(data);
                }

                Monitor.PulseAll(events);
            }
        }

        private void TxComplete(Object sender, TOnTxCompleteArgs e) => Add("tx " + BitConverter.ToString(e.Data));
        private void RxReceived(Object sender, TOnRxReceivedArgs e) => Add("rx", e.Data);
        private void ChannelFailure(Object sender, TOnChannelFailureArgs e) => Add("failure " + e.Reason);
        private void ChannelClosed(Object sender, TOnChannelClosedArgs e) => Add("closed");

        public void Dispose()
        {
            // The channel is closed before unsubscribing, so events raised by the close still
            // reach the handlers.
            device.CloseConnection();
            device.OnTxComplete -= TxComplete;
            device.OnRxReceived -= RxReceived;
            device.OnChannelFailure -= ChannelFailure;
            device.OnChannelClosed -= ChannelClosed;
        }
    }
}
