/*
 * Runs each job of the library once, in an order the later steps depend on. It turns on the mail
 * service's registry switch, checks the settings file named by the first argument and copies it
 * under the common application data folder when it passes. It then lists user accounts and
 * changes, rereads and removes the mail service's entry through CIM, and finally watches the HSA
 * package. Both arguments are required: with fewer, args[0] or args[1] throws
 * IndexOutOfRangeException.
 */
using NLog;
using RstMailServiceUtils;
using RstMailServiceUtils.Cim;
using RstUtils;
using System;
using System.IO;

namespace RstMailServiceUtilsExample
{
    /// <summary>
    /// Does the part of the library's callers, the settings app and the installer: each job of
    /// the library in turn.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Arguments: the settings file to read and a new path for the mail service.
        /// </summary>
        public static void Main(string[] args)
        {
            ILogger logger = LogManager.GetCurrentClassLogger();

            var registryWrapper = new RegistryWrapper(logger);
            registryWrapper.SetMailServiceRegistryValue(true);
            Console.WriteLine($"Mail service enabled: {registryWrapper.GetMailServiceRegistryValue()}");

            var configManager = new MailNotifierConfigManager(new JsonConverterWrapper(), logger, new SecureDirectoryCreator(logger), new SecureFileCreator(logger), new FileSystemWrapper());
            // A settings file that fails the schema is reported but never written.
            var (validationPassed, mailNotificationConfig) = configManager.ReadFromFile(args[0]);
            Console.WriteLine($"Settings passed the schema: {validationPassed}");
            if (validationPassed)
            {
                var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MailNotifierConfigManager.MAIL_NOTIFIER_CONFIG_DIRECTORY_PATH, MailNotifierConfigManager.MAIL_NOTIFIER_CONFIG_FILE_NAME);
                configManager.WriteToFile(configPath, mailNotificationConfig);
                Console.WriteLine($"Settings written to {configPath}");
            }

            using (var cimHelper = new CimHelper(logger))
            {
                // .Result and .Wait block on the async calls, so a failure inside one surfaces
                // here as an AggregateException.
                foreach (var userAccount in cimHelper.EnumerateUserAccountsAsync().Result)
                {
                    Console.WriteLine($"User account: {userAccount.CimInstanceProperties.GetPropertyValueAs<string>("Name")}");
                }

                Console.WriteLine($"Service path: {cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME).Result}");
                cimHelper.ChangeServicePathAsync(MailServiceConsts.SERVICE_NAME, args[1]).Wait();
                Console.WriteLine($"Service path after the change: {cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME).Result}");
                // Removal comes after the change and reread, since the entry is gone afterwards;
                // the read that follows shows what a removed service gives.
                cimHelper.RemoveServiceAsync(MailServiceConsts.SERVICE_NAME).Wait();
                Console.WriteLine($"Service path after the removal: {cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME).Result}");
            }

            var hsaPackageMonitor = new HsaPackageMonitor(logger);
            hsaPackageMonitor.HsaInstalling += (sender, e) => Console.WriteLine("HSA package installing");
            hsaPackageMonitor.HsaUninstalling += (sender, e) => Console.WriteLine("HSA package uninstalling");
            hsaPackageMonitor.HsaUpdating += (sender, e) => Console.WriteLine("HSA package updating");
            Console.WriteLine("Watching the HSA package until a line or the end of input");
            // Blocks so the process stays alive and the monitor's handlers can still fire; any
            // line or end of input ends Main.
            Console.ReadLine();
        }
    }
}
