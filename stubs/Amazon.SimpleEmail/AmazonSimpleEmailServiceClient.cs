// Stand-in for the AWS SES client (Amazon.SimpleEmail), which is not served here and whose service
// can't be reached: SendRawEmail writes the raw MIME bytes as <MessageId>.eml into the pickup
// folder of system.net/mailSettings/smtp and answers that MessageId.
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Amazon.SimpleEmail.Model;

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceClient
    {
        public AmazonSimpleEmailServiceClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        public SendRawEmailResponse SendRawEmail(SendRawEmailRequest request)
        {
            var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            var folder = section.SpecifiedPickupDirectory.PickupDirectoryLocation;
            var messageId = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(Path.Combine(folder, messageId + ".eml"), request.RawMessage.Data.ToArray());
            return new SendRawEmailResponse { MessageId = messageId };
        }

        public Task<SendRawEmailResponse> SendRawEmailAsync(SendRawEmailRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => SendRawEmail(request), cancellationToken);
        }
    }
}

namespace Amazon.SimpleEmail.Model
{
    public class RawMessage
    {
        public MemoryStream Data { get; set; }
    }

    public class SendRawEmailRequest
    {
        public RawMessage RawMessage { get; set; }
    }

    public class SendRawEmailResponse
    {
        public string MessageId { get; set; }
    }
}
