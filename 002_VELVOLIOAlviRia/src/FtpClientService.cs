/*
 * Uploads a seekable stream to an FTP or FTPS server and raises UploadProgressChanged after each
 * chunk. UploadFile resets the retry counters and rewinds the stream, then UploadProcess copies
 * the stream in 1 MiB chunks. On a recoverable WebException, UploadProcess waits 500 ms and calls
 * itself with the position reached, switching to append so the server file is resumed. The Abort
 * flag ends the copy loop after the current chunk.
 */
using System;
using System.IO;
using System.Net;

namespace VELVOLIO.AlviRia
{
    public class FtpClientService
    {
        /// <summary>
        /// 1048576 = 1024 × 1024, so each read and write moves at most 1 MiB.
        /// </summary>
        private const Int32 BUFFER_SIZE = 1048576;

        private string HostIp { get; set; }
        private int Port { get; set; }
        private string UserName { get; set; }
        private string Password { get; set; }
        private bool EnableSsl { get; set; }

        public event EventHandler<UploadProgressChangedLibArgs> UploadProgressChanged;
        public int RetryTimes { get; set; }
        /// <summary>
        /// UploadFile resets this to 1 and RetryTimes to 10, overwriting any values set beforehand.
        /// </summary>
        public int CurrentRetryTime { get; set; }
        public Boolean Abort { get; set; }

        public FtpClientService(string hostIp, string userName, string password, Boolean enableSsl = false, int port = 21)
        {
            HostIp = hostIp;
            Port = port;
            UserName = userName;
            Password = password;
            EnableSsl = enableSsl;
        }

        public void UploadFile(Stream stream, string remoteDirectory, string remoteFileName)
        {
            this.RetryTimes = 10;
            this.CurrentRetryTime = 1;
            stream.Position = 0;
            this.UploadProcess(stream, remoteDirectory, remoteFileName, 0);
        }

        private void UploadProcess(Stream stream, string remoteDirectory, string remoteFileName, long offSet)
        {
            // A non-zero offset comes only from a retry, so the request appends to the partial
            // file instead of replacing it.
            string method = offSet > 0 ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile;
            Uri uri = new Uri(string.Format("ftp://{0}:{1}/{2}/{3}", HostIp, Port, remoteDirectory, remoteFileName));
            FtpWebRequest ftpWebRequest = this.CreateFtpWebRequest(uri, method);
            ftpWebRequest.ContentOffset = offSet;
            Int64 bytesSend = 0;
            Int64 totalBytesSend = 0;
            try
            {
                using (Stream requestStream = ftpWebRequest.GetRequestStream())
                {
                    totalBytesSend = stream.Length;
                    stream.Seek(offSet, SeekOrigin.Begin);
                    Byte[] buffer = new Byte[FtpClientService.BUFFER_SIZE];
                    int bytesRead;
                    do
                    {
                        bytesRead = stream.Read(buffer, 0, FtpClientService.BUFFER_SIZE);
                        requestStream.Write(buffer, 0, bytesRead);
                        // This is the resume offset for a retry if a later write throws.
                        bytesSend = stream.Position;
                        if (this.UploadProgressChanged != null && !this.Abort)
                        {
                            this.UploadProgressChanged(this, new UploadProgressChangedLibArgs(stream.Position, stream.Length, TransmissionState.Uploading));
                        }
                    }
                    while (bytesRead != 0 && !this.Abort);
                    bytesSend = stream.Length;
                }
            }
            catch (WebException ex)
            {

                FtpWebResponse ftpWebResponse = (FtpWebResponse)ex.Response;
                // Connection failures, protocol violations and FTP 550 (file unavailable) are
                // rethrown without retrying.
                if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.ServerProtocolViolation || (ftpWebResponse != null && ftpWebResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable))
                {
                    if (ftpWebResponse != null) ftpWebResponse.Close();
                    throw;
                }
                if (ftpWebResponse != null) ftpWebResponse.Close();
                // The counter is checked before it is incremented from 1, so RetryTimes 10 allows
                // 10 retries, 11 attempts in all.
                if (this.CurrentRetryTime <= this.RetryTimes)
                {
                    this.CurrentRetryTime++;
                    if (this.UploadProgressChanged != null)
                    {
                        // If GetRequestStream itself failed, both counts are still 0 and
                        // Procent_.Get reports 100.
                        this.UploadProgressChanged(this, new UploadProgressChangedLibArgs(bytesSend, totalBytesSend, TransmissionState.Retrying));
                    }
                    // wait and try again
                    System.Threading.Thread.Sleep(500);
                    // Each retry recurses on the same stream, so the stream must stay open and
                    // seekable until UploadFile returns.
                    this.UploadProcess(stream, remoteDirectory, remoteFileName, bytesSend);
                    return;
                }
                throw;
            }
        }

        private FtpWebRequest CreateFtpWebRequest(Uri uri, string method)
        {
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(uri);
            // With no proxy, requests go straight to the server; passive mode has the client open
            // the data connection.
            ftpWebRequest.Proxy = null;
            ftpWebRequest.Credentials = new NetworkCredential(UserName, Password);
            ftpWebRequest.KeepAlive = true;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.UsePassive = true;
            ftpWebRequest.Method = method;
            // EnableSsl makes the request use explicit FTPS (AUTH TLS) on the same port.
            ftpWebRequest.EnableSsl = EnableSsl;
            return ftpWebRequest;
        }
    }
}
