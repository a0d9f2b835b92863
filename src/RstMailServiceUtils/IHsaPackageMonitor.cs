/*
 * Declares events for installing, uninstalling and updating the HSA package.
 */
using System;

namespace RstMailServiceUtils
{
    public interface IHsaPackageMonitor
    {
        event EventHandler HsaInstalling;
        event EventHandler HsaUninstalling;
        event EventHandler HsaUpdating;
    }
}
