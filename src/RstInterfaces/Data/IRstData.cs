using RST.Types;
using System.Collections.Generic;

namespace RST.Data.SessionData
{
    /// <summary>
    /// The storage driver's data of the current session.
    /// </summary>
    public interface IRstData
    {
        IEnumerable<ISystemInfo> SystemInfoList { get; }

        IEnumerable<IController> ControllerList { get; }

        IEnumerable<IDisk> DiskList { get; }
    }
}
