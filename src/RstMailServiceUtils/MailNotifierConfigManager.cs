/*
 * Loads and saves the mail notifier settings as JSON. ReadFromFile reads the text and checks it
 * against a schema embedded in this assembly, and deserializes only when the check passes.
 * WriteToFile first prepares the directory and the file through the injected creators, then
 * serializes and writes. Neither method throws; failures are logged and reported through the
 * return values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NJsonSchema;
using NJsonSchema.Validation;
using RstInterfaces.Settings;
using RstInterfaces.Utils;
using RstUtils;
using NLog;

namespace RstMailServiceUtils
{
    public class MailNotifierConfigManager : IMailNotifierConfigManager
    {
        public const string MAIL_NOTIFIER_CONFIG_FILE_NAME = "RstMailConfig.json";

        public const string MAIL_NOTIFIER_CONFIG_DIRECTORY_PATH = @"Intel\RST";
        public const string JSON_DESERIALIZE_ERROR = "Failed to read mail notifier configuration from file";

        private readonly IJsonConverterWrapper _jsonConverterWrapper;
        private readonly ILogger _logger;
        private readonly ISecureDirectoryCreator _secureDirectoryCreator;
        private readonly ISecureFileCreator _secureFileCreator;
        private readonly IFileSystemWrapper _fileSystemWrapper;

        /// <summary>
        /// Replaced on every validation with a freshly parsed copy of the embedded schema.
        /// </summary>
        public JsonSchema _schema = null;

        public MailNotifierConfigManager(IJsonConverterWrapper jsonConverterWrapper, ILogger logger, ISecureDirectoryCreator secureDirectoryCreator, ISecureFileCreator secureFileCreator, IFileSystemWrapper fileSystemWrapper) 
        {
            _jsonConverterWrapper = jsonConverterWrapper;
            _logger = logger;
            _secureDirectoryCreator = secureDirectoryCreator;
            _secureFileCreator = secureFileCreator;
            _fileSystemWrapper = fileSystemWrapper;
        }

        /// <summary>
        /// An empty path or a missing file gives (false, null), and a schema failure also gives
        /// (false, null). If deserialization throws after validation passed, the result is (true,
        /// null), so a true flag alone does not guarantee a config.
        /// </summary>
        public (bool _validationPassed, IMailNotificationConfig _mailNotificationConfig) ReadFromFile(string filePath)
        {
            var validationPassed = false;
            IMailNotificationConfig mailNotificationConfig = null;

            if (!string.IsNullOrEmpty(filePath) && _fileSystemWrapper.Exists(filePath))
            {
                try
                {
                    var json = _fileSystemWrapper.ReadAllText(filePath);
                    validationPassed = ValidateWithSchema(json);

                    if (validationPassed)
                    {
                        mailNotificationConfig = _jsonConverterWrapper.Deserialize<MailNotificationConfig>(json);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, JSON_DESERIALIZE_ERROR);
                }
            }

            return (validationPassed, mailNotificationConfig);
        }

        public bool WriteToFile(string filePath, IMailNotificationConfig mailNotificationConfig)
        {
            try
            {
                // SecureDirectoryCreator and SecureFileCreator catch and log their own exceptions.
                // With them, a failure in these two calls neither stops the write nor makes this
                // method return false.
                _secureDirectoryCreator.CreateSecureDirectory(filePath);
                // The file is created before the write, so WriteAllText writes into a file that
                // already carries the restricted ACL.
                _secureFileCreator.CreateSecureConfig(filePath);

                var json = _jsonConverterWrapper.Serialize(mailNotificationConfig);
                _fileSystemWrapper.WriteAllText(filePath, json);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save mail notifier configuration to file");
            }

            return false;
        }

        private bool ValidateWithSchema(string json)
        {
            var validationPassed = false;

            // The resource name is the assembly name plus the schema file name. A missing resource
            // gives a null stream, and the StreamReader then throws, which ReadFromFile catches.
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(RstMailServiceUtils)}.MailConfigSchema.json"))
            {
                var mailConfigSchemaAsString = new StreamReader(stream).ReadToEnd();
                _schema = JsonSchema.FromJsonAsync(mailConfigSchemaAsString).GetAwaiter().GetResult();
            }
            
            var validator = new JsonSchemaValidator();
            var validationErrors = validator.Validate(json, _schema);

            if (validationErrors.Any())
            {
                var msg = new StringBuilder();
                msg.AppendLine(JSON_DESERIALIZE_ERROR);

                foreach (var error in validationErrors)
                {
                    msg.AppendLine($"{MAIL_NOTIFIER_CONFIG_FILE_NAME}({error.LineNumber}:{error.LinePosition}) {error.Path.Remove(0, 2)} {error.Kind}");
                }

                _logger.Error(msg.ToString());
            }
            else
            {
                validationPassed = true;
            }

            return validationPassed;
        }
    }
}
