/*
 * Abstract base for the mail senders. Create maps a proxy kind to SMTP, SendGrid or SES, stores
 * both settings and then calls Init; Init reads those settings, so this order must hold. Send and
 * SendAsync run the subclass's Do or DoAsync and dispose the message only if that call completes
 * without throwing.
 */
using System;
using System.Threading.Tasks;
using VELVOLIO.AlviRia.Configuration.Settings;
using System.Net.Mail;

namespace VELVOLIO.AlviRia
{
    internal abstract class IEmailProxy
    {
        protected abstract void Init();

        protected abstract void Do(MailMessage mailMessage);

        protected abstract Task DoAsync(MailMessage mailMessage);

        public SmtpSetting SmtpSetting { get; set; }

        public SmtpApiSetting SmtpApiSetting { get; set; }

        internal static IEmailProxy Create(SmtpProxies proxy, SmtpSetting smtpSetting, SmtpApiSetting smtpApiSetting)
        {
            IEmailProxy p = null;
            switch (proxy)
            {
                case SmtpProxies.SendGridAPI:
                    p = new SendGridEmailProxy();
                    break;
                case SmtpProxies.AwsAPI:
                    p = new AwsEmailProxy();
                    break;
                // Smtp and any unlisted proxy kind share the plain SMTP sender.
                case SmtpProxies.Smtp:
                default:
                    p = new SmtpEmailProxy();
                    break;
            }
            p.SmtpSetting = smtpSetting;
            p.SmtpApiSetting = smtpApiSetting;
            p.Init();

            return p;
        }

        public void Send(MailMessage mailMessage)
        {
            this.Do(mailMessage);
            mailMessage.Dispose();
        }

        public async Task SendAsync(MailMessage mailMessage)
        {
            await DoAsync(mailMessage);
            mailMessage.Dispose();
        }

    }
}
