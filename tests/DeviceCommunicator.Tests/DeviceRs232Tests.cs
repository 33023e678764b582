/*
 * Tests the RS232 channel on real pseudo-terminals. Each test gets its own temporary folder for
 * the terminal links. Any socat started is recorded, so that Dispose can kill it before deleting
 * the folder. The port that does not exist lies inside the same folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Xunit;

namespace DeviceCommunicator.Tests
{
    //  Runs the RS232 channel over a pseudo-terminal pair made by socat, whose far end another socat echoes.
    public class DeviceRs232Tests : IDisposable
    {
        /// <summary>
        /// A new folder is made for each test instance, so the links of different tests never
        /// clash.
        /// </summary>
        private readonly String        folder          = Directory.CreateTempSubdirectory("rs232").FullName;
        private readonly List<Process> socat_processes = new List<Process>();

        public void Dispose()
        {
            foreach (Process socat in socat_processes)
            {
                // WaitForExit makes sure socat has ended before its links are deleted with the
                // folder.
                socat.Kill();
                socat.WaitForExit();
            }

            Directory.Delete(folder, true);
        }

        [Fact]
        public void EchoesTwoMessagesOverThePortAndCloses()
        {
            String near_end = Path.Combine(folder, "A");
            String far_end  = Path.Combine(folder, "B");

            // socat links two pseudo-terminals as A and B. The options raw and echo=0 pass bytes
            // through unchanged, and the terminal does not echo them itself.
            socat_processes.Add(Process.Start("socat", $"pty,raw,echo=0,link={near_end} pty,raw,echo=0,link={far_end}"));
            // socat starts on its own, so the test waits up to 5 s for both links.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(near_end) && File.Exists(far_end), 5000));
            // cat writes back each byte it reads on B, so whatever is sent on A comes back.
            socat_processes.Add(Process.Start("socat", $"{far_end},raw,echo=0 EXEC:cat"));

            IDeviceCommunicator device = new FactoryDeviceCommunicator().GetDeviceType(near_end, DeviceTypes.RS232);

            using (ChannelRecorder recorder = new ChannelRecorder(device))
            {
                recorder.EchoesTwoMessagesAndCloses();
            }
        }

        [Fact]
        public void OpenFailsOnAPortThatDoesNotExist()
        {
            // Nothing ever creates this path.
            Assert.False(new FactoryDeviceCommunicator().GetDeviceType(Path.Combine(folder, "none"), DeviceTypes.RS232).OpenConnection());
        }
    }
}
