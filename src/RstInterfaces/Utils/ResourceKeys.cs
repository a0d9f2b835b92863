namespace RstInterfaces.Utils
{
    /// <summary>
    /// Names of the texts in the string resources.
    /// </summary>
    public enum ResourceKeys
    {
        None,
        Report_Controller,
        Report_Controller_ControllerFlag,
        Report_Controller_ControllerType_RaidNonRaidOrIrrtDisks,
        Report_Controller_ControllerType_RstSataPcieRaid,
        Report_Controller_ControllerType_RstVirtual,
        Report_Controller_DeviceId,
        Report_Controller_NonSsdDisksManaged,
        Report_Controller_RohiEnabled,
        Report_Controller_SsdDisksRecognized,
        Report_Controller_TotalDisksSupported,
        Report_Controller_TotalVolumesSupported,
        Report_Controller_VendorId,
        Report_Disk,
        Report_Disk_ControllerSerialNumber,
        Report_Disk_DiskAddressPort,
        Report_Disk_FirmwareVersion,
        Report_Disk_IsHmbSupported,
        Report_Disk_IsSystemDisk,
        Report_Disk_LogicalSectorSize,
        Report_Disk_Model,
        Report_Disk_PhysicalSectorSize,
        Report_Disk_SerialNumber,
        Report_Disk_State,
        Report_Disk_TotalSize,
        Report_Disk_Type,
        Report_Disk_Usage,
        Report_HardwareInformation,
        Report_LpmStatus,
        Report_RstInformation,
        Report_RstInformation_RstDriverVersion,
        Report_SystemInformation,
        Report_SystemInformation_BIOS,
        Report_SystemInformation_CPU,
        Report_SystemInformation_OperatingSystem,
        Report_SystemInformation_OperatingSystemLanguage,
        Report_SystemInformation_OperatingSystemVersion,
        Report_SystemInformation_SystemManufacturer,
        Report_SystemInformation_SystemModel,
        Report_SystemInformation_SystemName,
    }
}
