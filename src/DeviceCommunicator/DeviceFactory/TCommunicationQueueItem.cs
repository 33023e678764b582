/*
 * Copies the bytes to send, so later changes to the caller's array don't alter what is queued.
 */
using System;

namespace DeviceCommunicator.DeviceFactory
{
    public class TCommunicationQueueItem
    {
        public Byte[] Data { get; private set; }

        public TCommunicationQueueItem(Byte[] data_source)
        {  
            Data = new Byte[data_source.Length];

            data_source.CopyTo(Data, 0);
        }
    }
}
