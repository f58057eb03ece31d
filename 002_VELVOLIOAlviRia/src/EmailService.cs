/*
 * Entry point for sending mail: callers build a message with NewMailMessage, then Send or
 * SendAsync picks a proxy and hands the message to it. When notify mail is disabled in
 * configuration, both send methods return at once without sending anything. The proxy disposes the
 * MailMessage after a successful send.
 */
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Configuration.Settings;
using SendGrid.Helpers.Mail;
using System;
using System.Net.Mail;
using System.Threading.Tasks;

namespace VELVOLIO.AlviRia
{
    public class EmailService
    {
        public void Send(
            SmtpSetting customSmtpSetting,
            MailMessage mailMessage
            )
        {
            //工具設定不發信 或 訊息發送提示
            if (!AlviRiaConfig.EnabledNotifyMail) return;

            var proxy = this.GetEmailProxy(customSmtpSetting);
            proxy.Send(mailMessage);
        }

        public Task SendAsync(
            SmtpSetting customSmtpSetting,
            MailMessage mailMessage
            )
        {
            //工具設定不發信 或 訊息發送提示
            if (!AlviRiaConfig.EnabledNotifyMail) return Task.FromResult(0);

            var proxy = this.GetEmailProxy(customSmtpSetting);
            return proxy.SendAsync(mailMessage);
        }

        /// <summary>
        /// A custom setting overrides both the configured proxy kind and the SMTP setting and
        /// forces plain SMTP. The API setting always comes from configuration, and each call builds
        /// a new proxy.
        /// </summary>
        private IEmailProxy GetEmailProxy( SmtpSetting customSmtpSetting)
        {
            var setting = AlviRiaConfig.Email.SmtpSetting;
            var proxy = AlviRiaConfig.Email.SmtpProxy;
            if (customSmtpSetting != null)
            {
                proxy = SmtpProxies.Smtp;
                setting = customSmtpSetting;
            }


            var mailProxy = IEmailProxy.Create(proxy, setting, AlviRiaConfig.Email.SmtpApiSetting);
            return mailProxy;
        }

        public MailMessage NewMailMessage(SmtpSetting customSmtpSetting,string subject,string body)
        {
            var defaultMsg = new MailMessage();
            defaultMsg.Subject = subject;
            defaultMsg.Body = body;
            defaultMsg.IsBodyHtml = true;

            if (customSmtpSetting != null)
                defaultMsg.From = new MailAddress(customSmtpSetting.From, customSmtpSetting.From);
            else if (defaultMsg.From == null)
                defaultMsg.From = new MailAddress(AlviRiaConfig.Email.SmtpSetting.From, AlviRiaConfig.Email.SmtpSetting.From);

            // Strips CR and LF so the subject stays one header line; a subject with a line break
            // between "Q1" and "Report" becomes "Q1Report".
            defaultMsg.Subject = defaultMsg.Subject.Replace("\n", "").Replace("\r", "");

            return defaultMsg;

        }
    }
}
