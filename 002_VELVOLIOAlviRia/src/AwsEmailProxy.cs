/*
 * Sends mail through Amazon SES as a raw MIME message. Init builds one SES client from the API
 * settings: it reads the region system name from the Url setting and the access key pair from Key
 * and Secret, so SmtpApiSetting must be set before Init runs. Do and DoAsync each turn the
 * MailMessage into MIME bytes and pass them to SendRawEmail. Recipients and sender travel in the
 * headers of that message.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleEmail;
using Amazon.SimpleEmail.Model;
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;

namespace VELVOLIO.AlviRia
{
    internal class AwsEmailProxy : IEmailProxy
    {
        private AmazonSimpleEmailServiceClient Client;
        protected override void Init()
        {
            var endpoint = RegionEndpoint.GetBySystemName(this.SmtpApiSetting.Url);
            this.Client = new AmazonSimpleEmailServiceClient(this.SmtpApiSetting.Key, this.SmtpApiSetting.Secret, endpoint);
        }

        protected override async Task DoAsync(MailMessage mailMessage)
        {
            SendRawEmailRequest request = this.ConvertToProxyMail(mailMessage);

            var response = await this.Client.SendRawEmailAsync(request);
            var messageId = response.MessageId;
        }

        protected override void Do(MailMessage mailMessage)
        {
            SendRawEmailRequest request = this.ConvertToProxyMail(mailMessage);

            var response = this.Client.SendRawEmail(request);
            var messageId = response.MessageId;
        }

        private SendRawEmailRequest ConvertToProxyMail(MailMessage mailMessage)
        {
            RawMessage message = new RawMessage();

            //to,cc,bcc,from 這四個欄位,aws會自己處理
            using (var ms = ConvertMailMessageToMemoryStream(mailMessage))
            {
                message.Data = ms;
            }
            
            SendRawEmailRequest req = new SendRawEmailRequest();
            req.RawMessage = message;

            return req;
        }

        /// <summary>
        /// Produces the MIME text that System.Net.Mail would write to an SMTP server, using
        /// reflection on non-public framework members. It builds the internal MailWriter over a new
        /// MemoryStream, calls the message's internal Send with that writer and two true flags,
        /// then calls the writer's Close to finish writing. It relies on those internal names and
        /// signatures existing in the running framework; if one is absent, the lookup returns null
        /// and the next call throws.
        /// </summary>
        public static MemoryStream ConvertMailMessageToMemoryStream(MailMessage message)
        {
            Assembly assembly = typeof(System.Net.Mail.SmtpClient).Assembly; 
            Type _mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");
            MemoryStream _fileStream = new System.IO.MemoryStream();
            System.Reflection.ConstructorInfo _mailWriterContructor = _mailWriterType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(System.IO.Stream) }, null);
            object _mailWriter = _mailWriterContructor.Invoke(new object[] { _fileStream });
            System.Reflection.MethodInfo _sendMethod = typeof(System.Net.Mail.MailMessage).GetMethod("Send", BindingFlags.Instance | BindingFlags.NonPublic);
            _sendMethod.Invoke(message, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _mailWriter, true, true }, null);
            System.Reflection.MethodInfo _closeMethod = _mailWriter.GetType().GetMethod("Close", BindingFlags.Instance | BindingFlags.NonPublic);
            _closeMethod.Invoke(_mailWriter, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { }, null);
            return _fileStream;
        }
    }
}
