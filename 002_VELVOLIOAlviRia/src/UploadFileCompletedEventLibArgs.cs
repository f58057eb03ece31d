/*
 * Carries the outcome of a finished upload: the bytes sent, the final TransmissionState and, when
 * one was supplied, the exception that ended it.
 */
using System;

namespace VELVOLIO.AlviRia
{
    public class UploadFileCompletedEventLibArgs : EventArgs
    {
        public Int64 TotalBytesSend { get; private set; }
        /// <summary>
        /// Unlike the other members, this property has a public setter, so a handler can change the
        /// state after construction.
        /// </summary>
        public TransmissionState TransmissionState { get; set; }
        public Exception Exception { get; private set; }

        public UploadFileCompletedEventLibArgs(long totalBytesSend, TransmissionState transmissionState)
        {
            this.TotalBytesSend = totalBytesSend;
            this.TransmissionState = transmissionState;
            this.Exception = null;
        }

        public UploadFileCompletedEventLibArgs(long totalBytesSend, TransmissionState transmissionState, Exception exception)
        {
            this.TotalBytesSend = totalBytesSend;
            this.TransmissionState = transmissionState;
            this.Exception = exception;
        }
    }
}
