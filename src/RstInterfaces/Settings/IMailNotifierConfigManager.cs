namespace RstInterfaces.Settings
{
    /// <summary>
    /// Reads and writes the mail settings file.
    /// </summary>
    public interface IMailNotifierConfigManager
    {
        (bool _validationPassed, IMailNotificationConfig _mailNotificationConfig) ReadFromFile(string filePath);

        bool WriteToFile(string filePath, IMailNotificationConfig mailNotificationConfig);
    }
}
