/*
 * Checks the mail notification settings manager, built from its real JSON, directory, file and
 * file-system helpers with a null logger, against files under a fresh temporary folder. xUnit
 * makes a new instance per test, so each test gets its own GUID-named folder, and Dispose removes
 * it with all its contents. One test writes settings into a subfolder that does not yet exist and
 * reads them back. The other passes broken, non-JSON, missing and empty paths to the reader and
 * expects a failed result.
 */
using NLog;
using RstInterfaces.Settings;
using RstMailServiceUtils;
using RstUtils;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace RstMailService.Tests
{
    /// <summary>
    /// The settings manager joined as a program joins it, in a temporary folder.
    /// </summary>
    public class MailNotifierConfigManagerTests : IDisposable
    {
        /// <summary>
        /// The folder is only named here. It is created by WriteText or by the manager's own write,
        /// so Dispose checks that it exists before deleting it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly MailNotifierConfigManager _manager;

        public MailNotifierConfigManagerTests()
        {
            var logger = LogManager.CreateNullLogger();
            _manager = new MailNotifierConfigManager(new JsonConverterWrapper(), logger, new SecureDirectoryCreator(logger), new SecureFileCreator(logger), new FileSystemWrapper());
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private string WriteText(string fileName, string text)
        {
            Directory.CreateDirectory(_folder);
            var path = Path.Combine(_folder, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void WriteToFile_IntoANewFolder_ReadsBackEqual()
        {
            // The test never creates the settings subfolder, so a true result that reads back
            // equal also shows that WriteToFile makes missing directories.
            var path = Path.Combine(_folder, "settings", MailNotifierConfigManager.MAIL_NOTIFIER_CONFIG_FILE_NAME);
            var config = new MailNotificationConfig { SmtpServer = "smtp.example.com", SmtpPort = 587, Sender = "raid@example.com", Recipients = new List<string> { "a@example.com", "b@example.com" } };

            Assert.True(_manager.WriteToFile(path, config));
            var (validationPassed, read) = _manager.ReadFromFile(path);

            Assert.True(validationPassed);
            Assert.Equal(config.SmtpServer, read.SmtpServer);
            Assert.Equal(config.SmtpPort, read.SmtpPort);
            Assert.Equal(config.Sender, read.Sender);
            Assert.Equal(config.Recipients, read.Recipients);
        }

        [Fact]
        public void ReadFromFile_GivesFalseAndNull_ForSchemaBreaksNonJsonAndMissingFiles()
        {
            // The array initializer runs WriteText before the missing.json entry, so the folder
            // exists and only the file is absent in that case.
            var invalid = new[]
            {
                WriteText("port-as-text.json", "{ \"SmtpServer\": \"smtp.example.com\", \"SmtpPort\": \"587\", \"Recipients\": [ \"a@example.com\" ] }"),
                WriteText("no-recipients.json", "{ \"SmtpServer\": \"smtp.example.com\" }"),
                WriteText("not-json.json", "smtp.example.com"),
                Path.Combine(_folder, "missing.json"),
                string.Empty,
            };

            foreach (var path in invalid)
            {
                // The null is cast to the interface type so that the expected tuple's element
                // types match the reader's result.
                Assert.Equal((false, (IMailNotificationConfig)null), _manager.ReadFromFile(path));
            }
        }
    }
}
