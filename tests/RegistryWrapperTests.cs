/*
 * Round-trips the mail service flag through the registry wrapper in the local machine hive, with
 * Mono's registry redirected to a folder under the temporary path. Dispose removes the whole key
 * after each test, and passing false keeps it from throwing when no key was ever created.
 */
using Microsoft.Win32;
using NLog;
using RstMailServiceUtils;
using System;
using System.IO;
using Xunit;

namespace RstMailService.Tests
{
    public class RegistryWrapperTests : IDisposable
    {
        private readonly RegistryWrapper _registryWrapper = new RegistryWrapper(LogManager.CreateNullLogger());

        public RegistryWrapperTests()
        {
            // Mono keeps the registry in this folder instead of /etc/mono/registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "RstMailService.Tests.registry"));
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RegistryWrapper.RelativeRstRegKeyPath, false);
        }

        [Fact]
        public void MailServiceFlag_ReadsBackWhatWasSet_AndFalseWhenTheValueIsMissing()
        {
            _registryWrapper.SetMailServiceRegistryValue(true);
            Assert.True(_registryWrapper.GetMailServiceRegistryValue());

            _registryWrapper.SetMailServiceRegistryValue(false);
            Assert.False(_registryWrapper.GetMailServiceRegistryValue());

            // Only the value is deleted and the key stays, which covers a flag that was never
            // written.
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryWrapper.RelativeRstRegKeyPath, true))
            {
                key.DeleteValue(RegistryWrapper.MailServiceEnabledRegistryValueName);
            }

            Assert.Equal(false, _registryWrapper.GetMailServiceRegistryValue());
        }
    }
}
