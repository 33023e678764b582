/*
 * Reads from a UsbBulkDevice on a BackgroundWorker and hands each chunk and each failure to its
 * owning channel. DoWork loops until cancelled, doing timed reads; results travel as
 * ReportProgress user states to ProgressChanged, which calls the owner's Notify methods on the
 * context captured by Start. A negative read count or an exception marks the channel unusable,
 * which stops reading but not the loop. Terminate requests the stop, and ChannelClosed turns true
 * once DoWork returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Segger;
using ThreadState = System.Threading.ThreadState;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    public class SeggerUsbRxThread : IDisposable
    {
        /// <summary>
        /// Passed to every ReadTimed call; cancellation is noticed only between calls, so it bounds
        /// how long Terminate waits.
        /// </summary>
        private const Int32 READ_TIMEOUT = 500;

        private IDeviceCommunicator      owner_channel;
        private UsbBulkDevice            usb_device;
        private BackgroundWorker         background_worker;      
        private Byte[]                   rx_buffer_actual;      
        private Stopwatch                stop_watch;
        /// <summary>
        /// After more than this many milliseconds in the loop it pauses 1 ms and restarts the
        /// count, so roughly once every 1.5 s.
        /// </summary>
        private const Int32              THREAD_SLEEP_AFTER_MILLISECONDS = 1500;

		/// <summary>
		/// False between Start and the end of DoWork; DeviceSeggerUsb polls it while closing.
		/// </summary>
		public Boolean ChannelClosed { get; private set; }

		/// <summary>
		/// True from Terminate onward, since CancellationPending stays set after the worker stops.
		/// </summary>
		public Boolean ChannelIsClosing => background_worker != null && background_worker.CancellationPending;

        private Boolean channel_unusable;
        /// <summary>
        /// Setting it back to false lets the running loop resume reading.
        /// </summary>
        public Boolean ChannelUnusable { get => channel_unusable; set => channel_unusable = value; }

        private const Int32 READ_BUFFER_MAX_SIZE = 1024;
        /// <summary>
        /// Turns off the zero-read failure check while set; DeviceSeggerUsb copies its own flag
        /// here on each Transmit.
        /// </summary>
        public Boolean IsFlashing { get; set; }

        public SeggerUsbRxThread(IDeviceCommunicator owner_channel, UsbBulkDevice usb_device)
        {
            this.owner_channel = owner_channel;
            this.usb_device    = usb_device;
            channel_unusable   = false;
            ChannelClosed      = true;
            stop_watch         = new Stopwatch();

            background_worker = new BackgroundWorker();
            background_worker.WorkerSupportsCancellation = true;
            background_worker.WorkerReportsProgress = true;
            background_worker.DoWork += DoWork;
            background_worker.RunWorkerCompleted += WorkerCompleted;
            background_worker.ProgressChanged += ProgressChanged;
        }

        private void WorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            ChannelClosed = true;
        }

        private void ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // Dispatches on the user state's type; every ReportProgress call passes 0 as the
            // percentage, which is ignored.
            if (e.UserState is TOnRxReceivedArgs)
            {
                owner_channel.NotifyRxReceived((TOnRxReceivedArgs)e.UserState);
            }

			if (e.UserState is TOnChannelFailureArgs)
			{
				owner_channel.NotifyChannelFailure((TOnChannelFailureArgs)e.UserState);
			}
		}

        //  Constantly try to read from the device and report when data is received.
        private void DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;
            Byte[] read_buffer_temp = new Byte[READ_BUFFER_MAX_SIZE - 1];
            Int32 bytes_read;
            Int32 consecutive_zero_reads_counter = 0;
            // Twenty empty reads in a row, counted only while not flashing, trigger one Receive
            // failure report.
            Int32 max_number_consecutive_zero_reads = 20;

            stop_watch.Start();

            while (!bw.CancellationPending)
            {
                if (!channel_unusable)
                {
                    //  Read() barfs sometimes.  Wrap it in an exception handler.
                    try
                    {
                        bytes_read = usb_device.ReadTimed(read_buffer_temp, READ_TIMEOUT);  
                        
                        if (!IsFlashing)
                        {
                            if (bytes_read == 0)
                            {
                                consecutive_zero_reads_counter++;
                            }

                            // Uses == so the report fires once when the count reaches 20, not
                            // again on the 21st and later; only a read that returns data resets
                            // the count. This report doesn't mark the channel unusable, so reading
                            // goes on.
                            if (bytes_read == 0 && consecutive_zero_reads_counter == max_number_consecutive_zero_reads)
                            {
                                background_worker.ReportProgress(0, new TOnChannelFailureArgs(owner_channel, ComFailTypes.Receive));
                            }
                        }
                        
                        // A negative count is treated as a device error.
                        if (bytes_read < 0)
                        {
                            channel_unusable = true;
                        }
                        else if (bytes_read > 0)
                        {
                            consecutive_zero_reads_counter = 0;
                            // A new array per chunk, because read_buffer_temp is overwritten by
                            // the next read while the posted report may still hold the data.
                            rx_buffer_actual = new Byte[bytes_read];
                            Array.Copy(read_buffer_temp, rx_buffer_actual, bytes_read);
                            background_worker.ReportProgress(0, new TOnRxReceivedArgs(owner_channel, rx_buffer_actual));
                        }
                    }
                    catch
                    {
                        channel_unusable = true;
                    }

                    // This sits inside the !channel_unusable branch, so the failure goes out only
                    // on the pass that set the flag.
                    if (channel_unusable)
                    {
						background_worker.ReportProgress(0, new TOnChannelFailureArgs(owner_channel, ComFailTypes.Receive));
					}
                }

                // This 1 ms pause is the loop's only sleep, including passes where reading is
                // skipped because the channel is unusable.
                if (stop_watch.ElapsedMilliseconds > THREAD_SLEEP_AFTER_MILLISECONDS)
                {
                    stop_watch.Reset();
                    Thread.Sleep(1);
                    stop_watch.Start();
                }
            }

            // Set here as well as in WorkerCompleted, so a waiter sees it as soon as the loop
            // ends.
            ChannelClosed = true;
        }

        public void Start()
        {
            ChannelClosed = false;
            // RunWorkerAsync throws InvalidOperationException while the worker is still busy, so
            // Start can't run again before a stop completes.
            background_worker.RunWorkerAsync();
        }

        public void Terminate()
        {
            background_worker.CancelAsync();
        }

        /// <summary>
        /// Unhooks the handlers and drops the worker; Start and Terminate need that worker, so the
        /// object can't be used afterward.
        /// </summary>
        public void Dispose()
        {
            if (background_worker != null)
            {
                background_worker.DoWork -= DoWork;
                background_worker.RunWorkerCompleted -= WorkerCompleted;
                background_worker.ProgressChanged -= ProgressChanged;

				background_worker = null;
                stop_watch = null;
            }
        }
    }
}
