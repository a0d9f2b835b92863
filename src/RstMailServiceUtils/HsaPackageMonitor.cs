/*
 * Turns the current user's package catalog events into three events limited to one package family.
 * The constructor opens the catalog inside the current-user impersonation scope and subscribes the
 * handlers there. Each handler compares the event's package family name with HsaPackageFamilyName
 * and raises the matching public event with this as sender.
 */
using NLog;
using System;
using Windows.ApplicationModel;

namespace RstMailServiceUtils
{
    public class HsaPackageMonitor : IHsaPackageMonitor
    {
        public const string HsaPackageFamilyName = "AppUp.IntelOptaneMemoryandStorageManagement_8j3eq9eme6ctt";
        /// <summary>
        /// Kept in a field so that the catalog and its subscriptions stay referenced for the
        /// monitor's lifetime.
        /// </summary>
        private PackageCatalog _catalog;

        public HsaPackageMonitor(ILogger logger)
        {
            ImpersonationUtils impersonationUtils = new ImpersonationUtils(logger);
            using (impersonationUtils.ImpersonateCurrentUser())
            {
                _catalog = PackageCatalog.OpenForCurrentUser();
                _catalog.PackageUninstalling += Catalog_PackageUninstalling;
                _catalog.PackageUpdating += Catalog_PackageUpdating;
                _catalog.PackageInstalling += Catalog_PackageInstalling;
            }
        }

        public event EventHandler HsaInstalling;

        public event EventHandler HsaUninstalling;

        public event EventHandler HsaUpdating;

        private void Catalog_PackageInstalling(PackageCatalog sender, PackageInstallingEventArgs args)
        {
            // The null-conditional chain treats events without package data as a mismatch instead
            // of throwing.
            if (args?.Package?.Id?.FamilyName == HsaPackageFamilyName)
            {
                HsaInstalling?.Invoke(this, new EventArgs());
            }
        }

        private void Catalog_PackageUninstalling(PackageCatalog sender, PackageUninstallingEventArgs args)
        {
            if (args?.Package?.Id?.FamilyName == HsaPackageFamilyName)
            {
                HsaUninstalling?.Invoke(this, new EventArgs());
            }
        }

        private void Catalog_PackageUpdating(PackageCatalog sender, PackageUpdatingEventArgs args)
        {
            // Updates are matched on TargetPackage, not on SourcePackage.
            if (args?.TargetPackage?.Id?.FamilyName == HsaPackageFamilyName)
            {
                HsaUpdating?.Invoke(this, new EventArgs());
            }
        }
    }
}
