// Stand-in for the storage driver's data, which comes from a device: the controllers, disks and
// system info are read from the JSON file named by RST_DATA, an object with the lists
// SystemInfoList, ControllerList and DiskList. Unset means empty lists.
using Newtonsoft.Json;
using RST.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace RST.Data.SessionData
{
    public class RstData : IRstData
    {
        public RstData()
        {
            var path = Environment.GetEnvironmentVariable("RST_DATA");
            var data = string.IsNullOrEmpty(path) ? new Data() : JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
            SystemInfoList = data.SystemInfoList;
            ControllerList = data.ControllerList;
            DiskList = data.DiskList;
        }

        public IEnumerable<ISystemInfo> SystemInfoList { get; }

        public IEnumerable<IController> ControllerList { get; }

        public IEnumerable<IDisk> DiskList { get; }

        private class Data
        {
            public List<SystemInfo> SystemInfoList { get; set; } = new List<SystemInfo>();

            public List<Controller> ControllerList { get; set; } = new List<Controller>();

            public List<Disk> DiskList { get; set; } = new List<Disk>();
        }
    }

    public class SystemInfo : ISystemInfo
    {
        public bool LPMStatus { get; set; }
    }

    public class Controller : IController
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public HashSet<ControllerFlagsEnum> ControllerFlags { get; set; } = new HashSet<ControllerFlagsEnum>();
        public ControllerTypeEnum ControllerType { get; set; }
        public uint TotalDisksSupported { get; set; }
        public uint TotalVolumesSupported { get; set; }
        public bool? RohiEnabled { get; set; }
        public ushort? VendorId { get; set; }
        public ushort? DeviceId { get; set; }
        public uint MajorDriverVersion { get; set; }
        public uint MinorDriverVersion { get; set; }
        public uint HotFixDriverVersion { get; set; }
        public uint BuildDriverVersion { get; set; }
    }

    public class Disk : IDisk
    {
        public uint ControllerId { get; set; }
        public uint DiskAddressController { get; set; }
        public uint DiskAddressPort { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        public string ControllerSerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public DiskStateEnum State { get; set; }
        public ulong TotalSize { get; set; }
        public uint LogicalSectorSize { get; set; }
        public uint PhysicalSectorSize { get; set; }
        public bool IsSystemDisk { get; set; }
        public DiskUsageEnum Usage { get; set; }
        public bool? IsHmbSupported { get; set; }
    }
}
