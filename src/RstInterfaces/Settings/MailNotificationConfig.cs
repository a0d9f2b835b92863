/*
 * Mutable class behind IMailNotificationConfig: every field is settable, and Recipients stays null
 * until something assigns it.
 */
using System.Collections.Generic;

namespace RstInterfaces.Settings
{
    public class MailNotificationConfig : IMailNotificationConfig
    {
        public string SmtpServer { get; set; }

        public int SmtpPort { get; set; }

        public string Sender { get; set; }

        public List<string> Recipients { get; set; }
    }
}
