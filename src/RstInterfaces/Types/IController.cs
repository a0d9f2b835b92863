/*
 * Read-only view of one storage controller: its flag set and type, how many disks and volumes it
 * supports, nullable vendor and device ids and setting, and its driver version split into four
 * numbers.
 */
using System.Collections.Generic;

namespace RST.Types
{
    /// <summary>
    /// A storage controller as the storage driver reports it.
    /// </summary>
    public interface IController
    {
        int Id { get; }

        string Name { get; }

        HashSet<ControllerFlagsEnum> ControllerFlags { get; }

        ControllerTypeEnum ControllerType { get; }

        uint TotalDisksSupported { get; }

        uint TotalVolumesSupported { get; }

        bool? RohiEnabled { get; }

        ushort? VendorId { get; }

        ushort? DeviceId { get; }

        uint MajorDriverVersion { get; }

        uint MinorDriverVersion { get; }

        uint HotFixDriverVersion { get; }

        uint BuildDriverVersion { get; }
    }
}
