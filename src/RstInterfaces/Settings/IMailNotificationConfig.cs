using System.Collections.Generic;

namespace RstInterfaces.Settings
{
    /// <summary>
    /// The mail settings: the SMTP server and port, the sender and the recipients.
    /// </summary>
    public interface IMailNotificationConfig
    {
        string SmtpServer { get; }

        int SmtpPort { get; }

        string Sender { get; }

        List<string> Recipients { get; }
    }
}
