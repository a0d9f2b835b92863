using System.Collections.Generic;

namespace RstInterfaces.Settings
{
    /// <summary>
    /// The mail settings: the SMTP server and port, the sender and the recipients.
    /// </summary>
    public interface IMailNotificationConfig
    {
        string SmtpServer { get; set; }

        int SmtpPort { get; set; }

        string Sender { get; set; }

        List<string> Recipients { get; set; }
    }
}
