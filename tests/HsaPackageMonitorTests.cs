/*
 * Each test gets a fresh catalog folder named by a GUID and points PACKAGE_CATALOG at it. It then
 * creates, writes or deletes package folders and waits for the monitor's events, which the file
 * watcher raises on other threads. Dispose unsets the variable and deletes the folder tree.
 */
using NLog;
using RstMailServiceUtils;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace RstMailService.Tests
{
    /// <summary>
    /// The monitor on the package catalog stand-in, whose packages are the sub-folders of a
    /// temporary folder.
    /// </summary>
    public class HsaPackageMonitorTests : IDisposable
    {
        /// <summary>
        /// Upper bound on each wait, so a missing event fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly string _catalog = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _hsaPackage;

        public HsaPackageMonitorTests()
        {
            _hsaPackage = Path.Combine(_catalog, HsaPackageMonitor.HsaPackageFamilyName);
            Directory.CreateDirectory(_catalog);
            Environment.SetEnvironmentVariable("PACKAGE_CATALOG", _catalog);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PACKAGE_CATALOG", null);
            Directory.Delete(_catalog, true);
        }

        [Fact]
        public void HsaInstalling_IsRaisedForTheHsaPackageOnly()
        {
            var monitor = new HsaPackageMonitor(LogManager.CreateNullLogger());
            var installing = 0;
            var installed = new ManualResetEventSlim();
            monitor.HsaInstalling += (sender, e) =>
            {
                // Counted with Interlocked because the handler runs on a watcher thread while the
                // test thread reads the count.
                Interlocked.Increment(ref installing);
                installed.Set();
            };

            Directory.CreateDirectory(Path.Combine(_catalog, "Other.App_1a2b3c"));
            Directory.CreateDirectory(_hsaPackage);

            Assert.True(installed.Wait(Timeout));
            // Gives an event for the other package time to arrive, were it raised.
            Thread.Sleep(500);
            Assert.Equal(1, installing);
        }

        [Fact]
        public void HsaUpdatingAndHsaUninstalling_AreRaisedForTheHsaPackage()
        {
            // Made before the monitor exists, so creating it raises no installing event.
            Directory.CreateDirectory(_hsaPackage);
            var monitor = new HsaPackageMonitor(LogManager.CreateNullLogger());
            var updating = new ManualResetEventSlim();
            var uninstalling = new ManualResetEventSlim();
            monitor.HsaUpdating += (sender, e) => updating.Set();
            monitor.HsaUninstalling += (sender, e) => uninstalling.Set();

            File.WriteAllText(Path.Combine(_hsaPackage, "AppxManifest.xml"), "<Package />");
            Assert.True(updating.Wait(Timeout));

            Directory.Delete(_hsaPackage, true);
            Assert.True(uninstalling.Wait(Timeout));
        }

        [Fact]
        public void ImpersonateCurrentUser_IsNullWithoutAnExplorerProcess()
        {
            Assert.Null(new ImpersonationUtils(LogManager.CreateNullLogger()).ImpersonateCurrentUser());
        }
    }
}
