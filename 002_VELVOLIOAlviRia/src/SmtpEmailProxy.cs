/*
 * Sends mail over plain SMTP with a new SmtpClient for each send. The client is built from host,
 * port and the SSL flag, plus network credentials when a user name is set, so Init has nothing to
 * prepare.
 */
using System.Net.Mail;
using System.Threading.Tasks;

namespace VELVOLIO.AlviRia
{
    internal class SmtpEmailProxy : IEmailProxy
    {
        protected override void Init()
        {
         
        }

        protected override Task DoAsync(MailMessage mailMessage)
        {
            var smtp = this.CreateSmtp();

            // The client outlives this method, so it is disposed from the completion handler
            // rather than a using block.
            smtp.SendCompleted += (s, e) =>
            {
                smtp.Dispose();
            };

            return smtp.SendMailAsync(mailMessage);
        }

        protected override void Do(MailMessage mailMessage)
        {
            using (var smtp = this.CreateSmtp())
            {
                smtp.Send(mailMessage);
            }
        }

        private SmtpClient CreateSmtp()
        {
            var smtp = new SmtpClient(this.SmtpSetting.Host, this.SmtpSetting.Port);

            if (!string.IsNullOrEmpty(this.SmtpSetting.UserName))
                smtp.Credentials = new System.Net.NetworkCredential(this.SmtpSetting.UserName, this.SmtpSetting.Password);

            smtp.EnableSsl = this.SmtpSetting.EnabledSsl;

            return smtp;
        }
    }
}
