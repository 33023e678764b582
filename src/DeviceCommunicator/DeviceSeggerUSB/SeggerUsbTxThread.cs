/*
 * Sends queued byte arrays to a UsbBulkDevice on a BackgroundWorker. Transmit copies data into a
 * thread-safe queue from any thread; DoWork drains it in order with timed writes and reports each
 * success or failure through ReportProgress, whose ProgressChanged handler calls the owner's
 * Notify methods on the context captured at Start. A short write or an exception marks the channel
 * unusable, which leaves remaining items queued and stops sending until ChannelUnusable is
 * cleared.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using Segger;
using Thread = System.Threading.Thread;
using ThreadState = System.Threading.ThreadState;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    public class SeggerUsbTxThread : IDisposable
    {
		private IDeviceCommunicator      owner_channel;
        private UsbBulkDevice            usb_device;
        private BackgroundWorker         background_worker;
		private ConcurrentQueue<TCommunicationQueueItem> transmit_queue;
        private Stopwatch                stop_watch;
        private const Int32              THREAD_SLEEP_AFTER_MILLISECONDS = 1500;

		public Boolean ChannelClosed { get; private set; }
		
		public Boolean ChannelIsClosing => background_worker != null && background_worker.CancellationPending;

		private Boolean channel_unusable;
        public Boolean ChannelUnusable { get => channel_unusable; set => channel_unusable = value; }

        /// <summary>
        /// Timeout passed to every WriteTimed call.
        /// </summary>
        private Int32 time_out = 100;

        public SeggerUsbTxThread(IDeviceCommunicator owner_channel, UsbBulkDevice usb_device)
        {
            this.owner_channel = owner_channel;
            this.usb_device = usb_device;
            channel_unusable = false;
            ChannelClosed = true;
            stop_watch = new Stopwatch();

            background_worker = new BackgroundWorker();
			background_worker.WorkerSupportsCancellation = true;
			background_worker.WorkerReportsProgress = true;
			background_worker.DoWork += DoWork;
			background_worker.ProgressChanged += ProgressChanged;
			background_worker.RunWorkerCompleted += RunWorkerCompleted;

			transmit_queue = new ConcurrentQueue<TCommunicationQueueItem>();
        }

        private void RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            ChannelClosed = true;
        }

        private void ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
			if (e.UserState is TOnTxCompleteArgs)
			{
				owner_channel.NotifyTxComplete((TOnTxCompleteArgs)e.UserState);
            }

			if (e.UserState is TOnChannelFailureArgs)
			{
				owner_channel.NotifyChannelFailure((TOnChannelFailureArgs)e.UserState);
			}
		}

        private void DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            stop_watch.Start();

			while (!bw.CancellationPending)
            {
                // The queue is drained before cancellation is checked again, so items already
                // queued are still written after Terminate unless a write fails.
                while (!channel_unusable && transmit_queue.Count > 0)
                {
                    try
                    {
                        if (transmit_queue.TryDequeue(out TCommunicationQueueItem data))
                        {
                            // A write counts only if the returned count equals the item's length;
                            // any other value, including a partial write, stops sending.
                            if (usb_device.WriteTimed(data.Data, time_out) == data.Data.Length)
                            {
                                background_worker.ReportProgress(0, new TOnTxCompleteArgs(owner_channel, data.Data));
                            }
                            else
                            {
                                channel_unusable = true;
                            }
                        }
                    }
                    catch
                    {
                        channel_unusable = true;
                    }

                    if (channel_unusable)
                    {
						// Reported once, since the inner loop exits as soon as the flag is set.
						background_worker.ReportProgress(0, new TOnChannelFailureArgs(owner_channel, ComFailTypes.Transmit));
					}

                    // Inside the drain loop only, so a long burst of queued writes pauses 1 ms
                    // roughly every 1.5 s.
                    if (stop_watch.ElapsedMilliseconds > THREAD_SLEEP_AFTER_MILLISECONDS)
                    {
                        stop_watch.Reset();
                        Thread.Sleep(1);
                        stop_watch.Start();
                    }
                }
            }

            // Set here too, so DeviceSeggerUsb's close loop sees it as soon as DoWork returns.
            ChannelClosed = true;
        }

        public void Transmit(Byte[] data)
        {
			// Data given while cancellation is pending or the channel is unusable is dropped
			// without any event.
			if (!ChannelIsClosing && !channel_unusable)
			{
				transmit_queue.Enqueue(new TCommunicationQueueItem(data));
            }
        }

        public void Start()
        {
            ChannelClosed = false;
            // Throws if the worker is still running, as RunWorkerAsync does when busy.
            background_worker.RunWorkerAsync();
        }

        public void Terminate()
        {
            background_worker.CancelAsync();
        }

        public void Dispose()
        {
            if (background_worker != null)
            {
                background_worker.DoWork -= DoWork;
                background_worker.ProgressChanged -= ProgressChanged;
                background_worker.RunWorkerCompleted -= RunWorkerCompleted;

				background_worker = null;
                stop_watch = null;
            }
        }
    }
}
