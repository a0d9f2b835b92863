namespace RST.Types
{
    /// <summary>
    /// A disk as the storage driver reports it, addressed by controller and port.
    /// </summary>
    public interface IDisk
    {
        uint ControllerId { get; }

        uint DiskAddressController { get; }

        uint DiskAddressPort { get; }

        string Model { get; }

        string Type { get; }

        string SerialNumber { get; }

        string ControllerSerialNumber { get; }

        string FirmwareVersion { get; }

        DiskStateEnum State { get; }

        ulong TotalSize { get; }

        uint LogicalSectorSize { get; }

        uint PhysicalSectorSize { get; }

        bool IsSystemDisk { get; }

        DiskUsageEnum Usage { get; }

        bool? IsHmbSupported { get; }
    }
}
