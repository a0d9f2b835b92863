// Stand-in for the Windows package catalog (Windows.ApplicationModel), which needs Windows. The
// current user's packages are the sub-folders of the folder named by PACKAGE_CATALOG, each named
// by its family name: a new sub-folder raises PackageInstalling, a removed one PackageUninstalling
// and a file written inside one PackageUpdating. Unset means no events.
using System;
using System.IO;
using Windows.Foundation;

namespace Windows.ApplicationModel
{
    public class PackageCatalog
    {
        private readonly string _root;
        // Kept in a field so the watcher raises events as long as the catalog lives.
        private readonly FileSystemWatcher _watcher;

        private PackageCatalog(string root)
        {
            if (string.IsNullOrEmpty(root))
            {
                return;
            }

            _root = Path.GetFullPath(root);
            _watcher = new FileSystemWatcher(_root) { IncludeSubdirectories = true };
            _watcher.Created += OnCreated;
            _watcher.Changed += OnChanged;
            _watcher.Deleted += OnDeleted;
            _watcher.EnableRaisingEvents = true;
        }

        public event TypedEventHandler<PackageCatalog, PackageInstallingEventArgs> PackageInstalling;

        public event TypedEventHandler<PackageCatalog, PackageUninstallingEventArgs> PackageUninstalling;

        public event TypedEventHandler<PackageCatalog, PackageUpdatingEventArgs> PackageUpdating;

        public static PackageCatalog OpenForCurrentUser()
        {
            return new PackageCatalog(Environment.GetEnvironmentVariable("PACKAGE_CATALOG"));
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            var names = PathNames(e.FullPath);
            if (names.Length == 1 && Directory.Exists(e.FullPath))
            {
                PackageInstalling?.Invoke(this, new PackageInstallingEventArgs(new Package(names[0])));
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            var names = PathNames(e.FullPath);
            if (names.Length > 1 && File.Exists(e.FullPath))
            {
                PackageUpdating?.Invoke(this, new PackageUpdatingEventArgs(new Package(names[0])));
            }
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            var names = PathNames(e.FullPath);
            if (names.Length == 1)
            {
                PackageUninstalling?.Invoke(this, new PackageUninstallingEventArgs(new Package(names[0])));
            }
        }

        /// <summary>
        /// The names of the path below the catalog folder; the first is the package's family name.
        /// </summary>
        private string[] PathNames(string path)
        {
            return path.Substring(_root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class Package
    {
        internal Package(string familyName)
        {
            Id = new PackageId(familyName);
        }

        public PackageId Id { get; }
    }

    public class PackageId
    {
        internal PackageId(string familyName)
        {
            FamilyName = familyName;
        }

        public string FamilyName { get; }
    }

    public class PackageInstallingEventArgs
    {
        internal PackageInstallingEventArgs(Package package)
        {
            Package = package;
        }

        public Package Package { get; }
    }

    public class PackageUninstallingEventArgs
    {
        internal PackageUninstallingEventArgs(Package package)
        {
            Package = package;
        }

        public Package Package { get; }
    }

    public class PackageUpdatingEventArgs
    {
        internal PackageUpdatingEventArgs(Package targetPackage)
        {
            TargetPackage = targetPackage;
        }

        public Package TargetPackage { get; }
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
