/*
 * Common contract for a device channel: open, close and send, with results reported through the
 * four events apart from OpenConnection's success flag. The Notify methods let code outside a
 * channel raise its events, as the Segger worker threads do, and IsFlashing is a read-write mode
 * flag an implementation may act on.
 */
using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;

namespace DeviceCommunicator.DeviceInterface
{
    public interface IDeviceCommunicator
    {
        event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        bool OpenConnection();
        void CloseConnection();
        void Transmit(Byte[] data);

        Boolean       IsOpen { get; }
        String        Port   { get; }
        Boolean       Present { get; }
        DeviceTypes   DeviceType { get; }

        void NotifyTxComplete(TOnTxCompleteArgs args);
        void NotifyRxReceived(TOnRxReceivedArgs args);
        void NotifyChannelFailure(TOnChannelFailureArgs args);
        void NotifyChannelClosed(TOnChannelClosedArgs args);

        Boolean IsFlashing { get; set; }
    }
}
