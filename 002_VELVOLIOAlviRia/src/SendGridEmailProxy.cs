/*
 * Sends mail through the SendGrid web API, using only the Secret setting as the API key. The
 * MailMessage is rebuilt as a SendGridMessage, with sender, subject, body, recipients and
 * attachments copied across. The synchronous Do blocks on the async path.
 */
using System.Threading.Tasks;
using System.Net.Mail;
using SendGrid;
using SendGrid.Helpers.Mail;
using System;
using System.Linq;
using System.Net;

namespace VELVOLIO.AlviRia
{
    internal class SendGridEmailProxy : IEmailProxy
    {
        private SendGridClient Client;
        protected override void Init()
        {
            this.Client = new SendGridClient(this.SmtpApiSetting.Secret);
        }

        protected override async Task DoAsync(MailMessage mailMessage)
        {
            SendGridMessage msg = this.ConvertToProxyMail(mailMessage);

            var response = await this.Client.SendEmailAsync(msg);

            this.ProdessResult(response);
        }

        /// <summary>
        /// Waiting on the task wraps any failure, including the WebException from ProdessResult, in
        /// an AggregateException.
        /// </summary>
        protected override void Do(MailMessage mailMessage)
        {
            this.DoAsync(mailMessage).Wait();
          
        }

        /// <summary>
        /// Only 202 Accepted counts as success; any other status, even 200, throws a WebException
        /// whose message is the response body.
        /// </summary>
        private void ProdessResult(Response response)
        {
            if (response.StatusCode != HttpStatusCode.Accepted)
            {
                var messageContent = response.Body.ReadAsStringAsync().Result;
                throw new WebException(messageContent);
            }
            var XMessageID = response.Headers.SingleOrDefault(o => o.Key == "X-Message-Id").Value?.FirstOrDefault();
        }

        private SendGridMessage ConvertToProxyMail(MailMessage mailMessage)
        {
            var msg = new SendGridMessage();
            msg.SetFrom(new EmailAddress(mailMessage.From.Address, mailMessage.From.DisplayName));
            msg.SetSubject(mailMessage.Subject);
            // The body is always sent as HTML, whatever IsBodyHtml says.
            msg.AddContent(MimeType.Html, mailMessage.Body);


            foreach (var item in mailMessage.To)
                msg.AddTo(item.Address, item.DisplayName);


            foreach (var item in mailMessage.CC)
                msg.AddCc(item.Address, item.DisplayName);

            foreach (var item in mailMessage.Bcc)
                msg.AddBcc(item.Address, item.DisplayName);

            foreach (var item in mailMessage.Attachments)
            {
                // Each attachment stream is rewound and read whole into Base64, the form the
                // attachment call takes, and is added under the attachment's Name.
                item.ContentStream.Position = 0;
                var file_content = new byte[item.ContentStream.Length];
                item.ContentStream.Read(file_content, 0, file_content.Length);
                var fileBase64 = Convert.ToBase64String(file_content);
                msg.AddAttachment(item.Name, fileBase64);
                file_content = null;
            }

            return msg;
        }
    }
}
