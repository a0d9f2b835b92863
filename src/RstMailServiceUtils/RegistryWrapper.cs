/*
 * Stores the mail service enabled flag as a DWORD under HKLM\SOFTWARE\Intel\RST. Reading treats 1
 * as true and anything else as false.
 */
using RstUtils;
using Microsoft.Win32;
using NLog;
using System;

namespace RstMailServiceUtils
{
    public class RegistryWrapper : IRegistryWrapper
    {
        public const string MailServiceEnabledRegistryValueName = "MailServiceEnabled";
        public const string RelativeRstRegKeyPath = @"SOFTWARE\Intel\RST";

        private readonly ILogger _logger;

        public RegistryWrapper(ILogger logger)
        {
            _logger = logger;
        }

        private bool GetValue(RegistryKey registryKey, string valueName)
        {
            try
            {
                if (registryKey.IsNotNull() && !string.IsNullOrEmpty(valueName))
                {
                    // A missing value makes this cast throw, and so does a value that is not an
                    // integer. Both cases are logged and give false, so only a stored 1 reads as
                    // true.
                    return (int)registryKey.GetValue(valueName) == 1;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        private void SetValue(RegistryKey registryKey, string valueName, bool value)
        {
            try
            {
                var dwordValue = value ? 1 : 0;
                registryKey.SetValue(valueName, dwordValue, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // Closing here releases the writable key opened by SetMailServiceRegistryValue,
                // which has no using block of its own.
                registryKey.Close();
            }
        }

        public bool? GetMailServiceRegistryValue()
        {
            try
            {
                // Opened read-only. If the key does not exist, GetValue still ends with false,
                // either through its check or through its catch.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RelativeRstRegKeyPath))
                {
                    return GetValue(registryKey, MailServiceEnabledRegistryValueName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // Null only when opening the key throws, such as on denied access, because GetValue
            // handles its own errors.
            return null;
        }

        public void SetMailServiceRegistryValue(bool enabled)
        {
            try
            {
                // CreateSubKey opens the key for writing, or creates it if it is absent.
                RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(RelativeRstRegKeyPath, true);
                if (registryKey.IsNotNull())
                {
                    SetValue(registryKey, MailServiceEnabledRegistryValueName, enabled);
                }
                else { _logger.Error("Creating registry key failed"); }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
