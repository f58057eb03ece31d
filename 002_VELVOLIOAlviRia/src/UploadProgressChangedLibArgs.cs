/*
 * Progress data for one upload event; FtpClientService raises it with Uploading after each chunk
 * and with Retrying before a resume.
 */
using System;
using VELVOLIO.AlviRia;

namespace VELVOLIO.AlviRia
{
    public class UploadProgressChangedLibArgs : EventArgs
    {
        public Int64 BytesSent { get; private set; }
        public Int64 TotalBytesToSend { get; private set; }
        public Int32 Procent { get; private set; }
        public TransmissionState TransmissionState { get; private set; }

        public UploadProgressChangedLibArgs(Int64 bytesSend, Int64 totalBytesToSend, TransmissionState transmission = TransmissionState.Uploading)
        {
            TransmissionState = transmission;
            this.BytesSent = bytesSend;
            this.TotalBytesToSend = totalBytesToSend;
            // The percentage is computed once here; a total of 0 gives 100 by Procent_.Get's rule.
            this.Procent = Procent_.Get(bytesSend, totalBytesToSend);
        }
    }
}
