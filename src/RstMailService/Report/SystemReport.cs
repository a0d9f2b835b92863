/*
 * Builds a system report from CIM queries and the IRstData snapshot, and renders it as HTML or as
 * plain text. The report is a tree under three root ISystemReportElement nodes, for system, RST
 * and hardware information. The constructor creates these roots, and FillDataAsync fills them
 * once, on the first GetHtml or GetString call. GetSystemDataAsync adds OS, computer, CPU and BIOS
 * entries, the LPM status and the driver version; GetControllersData adds one child per
 * controller, with that controller's disks as grandchildren. The HTML path turns each node into
 * nested div, ul and li elements and puts them into an embedded template, while the text path
 * flattens the same tree recursively.
 */
using Microsoft.Management.Infrastructure;
using NLog;
using RST.Data.SessionData;
using RST.Types;
using RstInterfaces.Report;
using RstInterfaces.Utils;
using RstMailService.Report;
using RstMailServiceUtils.Cim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RstMailService.Report
{
    public partial class SystemReport
    {
        #region Fields

        /// <summary>
        /// Source of the BIOS, CPU, OS and computer-system CIM instances read by the Get*InfoAsync
        /// methods.
        /// </summary>
        private ICimHelper _cimHelper;
        /// <summary>
        /// Gives every label in two forms: FetchEnglish returns the English text and Fetch returns
        /// the localized text.
        /// </summary>
        private IResourceFetcher _resourceFetcher;
        /// <summary>
        /// Snapshot of system entries, controllers and disks that the report is built from.
        /// </summary>
        private IRstData _rstData;

        /// <summary>
        /// Root of the hardware section: LPM status entries go in MoreInfo and one child per
        /// controller goes in Children.
        /// </summary>
        private ISystemReportElement _hardwareInformation;
        private ISystemReportElement _rstInformation;
        private ISystemReportElement _systemInformation;
        /// <summary>
        /// Every fill step appends to the three roots. Without this flag, each GetHtml or GetString
        /// call would add a second copy of all entries.
        /// </summary>
        private bool _dataCached = false;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Only creates the three empty roots; no CIM query runs until GetHtml or GetString is
        /// awaited.
        /// </summary>
        public SystemReport(IRstData rstData, IResourceFetcher resourceFetcher, ICimHelper cimHelper)
        {
            _rstData = rstData;
            _resourceFetcher = resourceFetcher;
            _cimHelper = cimHelper;

            _hardwareInformation = CreateReportElement(ResourceKeys.Report_HardwareInformation, string.Empty);
            _systemInformation = CreateReportElement(ResourceKeys.Report_SystemInformation, string.Empty);
            _rstInformation = CreateReportElement(ResourceKeys.Report_RstInformation, string.Empty);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Fills the roots once per instance, system data first and controllers second. Values read
        /// here stay in the report even if _rstData changes later, because the flag short-circuits
        /// every later call.
        /// </summary>
        private async Task FillDataAsync()
        {
            if( _dataCached)
            {
                return;
            }

            await GetSystemDataAsync(_rstData.SystemInfoList);
            GetControllersData(_rstData.ControllerList);
            // Set only after both steps finish, so a call that throws leaves the flag false.
            _dataCached = true;
        }

        private async Task<IEnumerable<string>> GetBiosInfoAsync()
        {
            List<string> biosInfo = new List<string>();
            IEnumerable<CimInstance> biosInstances = await _cimHelper.EnumerateBiosInstancesAsync();
            foreach (var biosInstance in biosInstances)
            {
                // Gives one string per BIOS instance: the manufacturer and the SMBIOS version
                // joined by a space.
                string manufacturer = biosInstance.CimInstanceProperties.GetPropertyValueAs<string>("Manufacturer");
                string caption = biosInstance.CimInstanceProperties.GetPropertyValueAs<string>("SMBIOSBIOSVersion");
                biosInfo.Add(manufacturer + " " + caption);
            }
            return biosInfo;
        }

        /// <summary>
        /// Reports a flag only when the set holds exactly one: {A} gives A, while an empty set or
        /// {A, B} gives Ctl_Match_None.
        /// </summary>
        private ControllerFlagsEnum GetControllerFlag(HashSet<ControllerFlagsEnum> controllerFlags)
        {
            return controllerFlags.Count() == 1 ? controllerFlags.First() : ControllerFlagsEnum.Ctl_Match_None;
        }

        private void GetControllersData(IEnumerable<IController> controllerList)
        {
            foreach (var controller in controllerList)
            {
                // Each controller becomes a child of the hardware root, with its properties in
                // MoreInfo and its disks in Children. Because of this, the HTML shows the property
                // list before the disk groups.
                var controllerElement = CreateReportElement(ResourceKeys.Report_Controller, controller.Name);
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_ControllerFlag, GetControllerFlag(controller.ControllerFlags)));
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_ControllerType, GetControllerType(controller.ControllerType)));
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_TotalDisksSupported, controller.TotalDisksSupported));
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_TotalVolumesSupported, controller.TotalVolumesSupported));
                // Both disk counts use only this controller's disks.
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_NonSsdDisksManaged, GetNumberOfDisksByUsage(GetDisksByControllerId((uint)controller.Id), DiskUsageEnum.Usage_Volume)));
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_SsdDisksRecognized, GetNumberOfDisksByUsage(GetDisksByControllerId((uint)controller.Id), DiskUsageEnum.Usage_Cache)));
                // Comparing with true gives false for a null value as well as for false.
                controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_RohiEnabled, controller.RohiEnabled == true));
                // Vendor and device ids appear only when present. The X format prints them as
                // uppercase hex, so 4660 becomes 0x1234.
                if (controller.VendorId != null)
                {
                    controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_VendorId, string.Format("0x{0:X}", controller.VendorId)));
                }
                if (controller.DeviceId != null)
                {
                    controllerElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Controller_DeviceId, string.Format("0x{0:X}", controller.DeviceId)));
                }

                // Uses the same filter as the disk counts above. The query is lazy, so it reads
                // _rstData.DiskList again at this point.
                IEnumerable<IDisk> disks = GetDisksByControllerId((uint)controller.Id);
                foreach (var disk in disks)
                {
                    // The disk group is titled by its controller and port address pair, not by its
                    // model.
                    var diskElement = CreateReportElement(ResourceKeys.Report_Disk, GetDiskAddress(disk));

                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_Model, disk.Model));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_State, disk.State));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_Type, disk.Type));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_TotalSize, disk.TotalSize));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_LogicalSectorSize, disk.LogicalSectorSize));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_PhysicalSectorSize, disk.PhysicalSectorSize));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_IsSystemDisk, disk.IsSystemDisk));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_Usage, disk.Usage));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_SerialNumber, disk.SerialNumber));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_ControllerSerialNumber, disk.ControllerSerialNumber));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_FirmwareVersion, disk.FirmwareVersion));
                    diskElement.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_Disk_IsHmbSupported, disk.IsHmbSupported == true));

                    controllerElement.Children.Add(diskElement);
                }
                _hardwareInformation.Children.Add(controllerElement);
            }
        }

        /// <summary>
        /// Gives one entry per processor instance, holding only its Name property.
        /// </summary>
        private async Task<IEnumerable<string>> GetCpuInfoAsync()
        {
            List<string> cpuInfo = new List<string>();
            IEnumerable<CimInstance> cpuInstances = await _cimHelper.EnumerateCpuInstancesAsync();
            foreach (var cpuInstance in cpuInstances)
            {
                string cpuName = cpuInstance.CimInstanceProperties.GetPropertyValueAs<string>("Name");
                cpuInfo.Add(cpuName);
            }
            return cpuInfo;
        }

        /// <summary>
        /// Builds a "Controller C, Port P" text in English and localized forms from the resource
        /// labels. For example, controller 1 and port 3 give the controller label, then 1, a comma,
        /// the port label, then 3. A disconnected disk shows the None resource text in place of
        /// both numbers.
        /// </summary>
        private (string english, string localized) GetDiskAddress(IDisk disk)
        {
            bool disconnected = disk.State == DiskStateEnum.State_Disconnect;
            var diskAddressControllerEnglish = disconnected ? _resourceFetcher.FetchEnglish(ResourceKeys.None) : disk.DiskAddressController.ToString();
            var diskAddressPortEnglish = disconnected ? _resourceFetcher.FetchEnglish(ResourceKeys.None) : disk.DiskAddressPort.ToString();
            var diskAddressControllerLocalized = disconnected ? _resourceFetcher.Fetch(ResourceKeys.None) : disk.DiskAddressController.ToString();
            var diskAddressPortLocalized = disconnected ? _resourceFetcher.Fetch(ResourceKeys.None) : disk.DiskAddressPort.ToString();
            var diskAddressEnglish = _resourceFetcher.FetchEnglish(ResourceKeys.Report_Controller) + " " + diskAddressControllerEnglish + ", " + _resourceFetcher.FetchEnglish(ResourceKeys.Report_Disk_DiskAddressPort) + " " + diskAddressPortEnglish;
            var diskAddressLocalized = _resourceFetcher.Fetch(ResourceKeys.Report_Controller) + " " + diskAddressControllerLocalized + ", " + _resourceFetcher.Fetch(ResourceKeys.Report_Disk_DiskAddressPort) + " " + diskAddressPortLocalized;
            return (diskAddressEnglish, diskAddressLocalized);
        }

        private IEnumerable<IDisk> GetDisksByControllerId(uint controllerId)
        {
            // Matches disks by ControllerId and returns a lazy query, so each enumeration reads
            // _rstData.DiskList again.
            return _rstData.DiskList.Where(x => x.ControllerId == controllerId);
        }

        private string GetDriverVersion(IEnumerable<IController> controllers)
        {
            // Takes the first controller, in list order, whose type has the Actual or Virtual bit
            // set, so controllers that are only Fake are skipped. For example, versions 18, 7, 6
            // and 1010 give "18.7.6.1010". With no match, the enum member name of
            // ResourceKeys.None is returned.
            var controller = controllers.FirstOrDefault(x => (x.ControllerType & (ControllerTypeEnum.ControllerType_Actual | ControllerTypeEnum.ControllerType_Virtual)) != 0);
            return controller == null ? ResourceKeys.None.ToString() : $"{controller.MajorDriverVersion}.{controller.MinorDriverVersion}.{controller.HotFixDriverVersion}.{controller.BuildDriverVersion}";
        }

        /// <summary>
        /// Pairs the English and localized texts of one resource key, in the (english, localized)
        /// shape that GetControllerType passes on as a value.
        /// </summary>
        private (string english, string localized) GetLabelStrings(ResourceKeys label)
        {
            return (_resourceFetcher.FetchEnglish(label), _resourceFetcher.Fetch(label));
        }

        private uint GetNumberOfDisksByUsage(IEnumerable<IDisk> diskList, DiskUsageEnum diskUsage)
        {
            // Uses a bitwise test, so a disk whose Usage has several bits set is counted under
            // each matching usage.
            var filtered = diskList.Where(x => (x.Usage & diskUsage) != 0);
            return (uint)filtered.Count();
        }

        private async Task<IEnumerable<(string Name, string Version, uint Language)>> GetOsInfoAsync()
        {
            List<(string, string, uint)> osInfo = new List<(string, string, uint)>();
            IEnumerable<CimInstance> osInstances = await _cimHelper.EnumerateOsInstancesAsync();
            foreach (var osInstance in osInstances)
            {
                // The name is Caption plus OSArchitecture; Version and the numeric OSLanguage code
                // are kept separately.
                string name = osInstance.CimInstanceProperties.GetPropertyValueAs<string>("Caption");
                string architecture = osInstance.CimInstanceProperties.GetPropertyValueAs<string>("OSArchitecture");
                string version = osInstance.CimInstanceProperties.GetPropertyValueAs<string>("Version");
                uint language = osInstance.CimInstanceProperties.GetPropertyValueAs<uint>("OSLanguage");
                osInfo.Add((name + " " + architecture, version, language));
            }
            return osInfo;
        }

        /// <summary>
        /// Each query is awaited in turn and appends to _systemInformation in a fixed order: all OS
        /// entries, then computer, CPU and BIOS entries. One LPM status entry per systemList item
        /// goes to the hardware root, and the driver version goes to the RST root.
        /// </summary>
        private async Task GetSystemDataAsync(IEnumerable<ISystemInfo> systemList)
        {
            var osInstances = await GetOsInfoAsync();
            foreach (var os in osInstances)
            {
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_OperatingSystem, os.Name));
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_OperatingSystemVersion, os.Version));
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_OperatingSystemLanguage, os.Language));
            }

            var systemInstances = await GetSystemInfoAsync();
            foreach (var system in systemInstances)
            {
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_SystemName, system.Name));
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_SystemManufacturer, system.Manufacturer));
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_SystemModel, system.Model));
            }

            var cpuInstances = await GetCpuInfoAsync();
            foreach (var cpu in cpuInstances)
            {
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_CPU, cpu));
            }

            var biosInstances = await GetBiosInfoAsync();
            foreach (var bios in biosInstances)
            {
                _systemInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_SystemInformation_BIOS, bios));
            }

            foreach (var system in systemList)
            {
                _hardwareInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_LpmStatus, system.LPMStatus));
            }

            _rstInformation.MoreInfo.Add(CreateReportElement(ResourceKeys.Report_RstInformation_RstDriverVersion, GetDriverVersion(_rstData.ControllerList)));
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Matches the exact enum value only. A value with several bits set, such as Actual
        /// combined with Virtual, falls to the default and shows the None label.
        /// </summary>
        private (string english, string localized) GetControllerType(ControllerTypeEnum controllerType)
        {
            switch (controllerType)
            {
                case ControllerTypeEnum.ControllerType_Actual:
                    return GetLabelStrings(ResourceKeys.Report_Controller_ControllerType_RstSataPcieRaid);

                case ControllerTypeEnum.ControllerType_Fake:
                    return GetLabelStrings(ResourceKeys.Report_Controller_ControllerType_RaidNonRaidOrIrrtDisks);

                case ControllerTypeEnum.ControllerType_Virtual:
                    return GetLabelStrings(ResourceKeys.Report_Controller_ControllerType_RstVirtual);

                default:
                    return GetLabelStrings(ResourceKeys.None);
            }
        }

        /// <summary>
        /// Gives one tuple per computer-system instance, in the order the CIM helper returns them.
        /// </summary>
        private async Task<IEnumerable<(string Name, string Manufacturer, string Model)>> GetSystemInfoAsync()
        {
            List<(string, string, string)> systemInfo = new List<(string, string, string)>();
            IEnumerable<CimInstance> systemInstances = await _cimHelper.EnumerateSystemInstancesAsync();
            foreach (var systemInstance in systemInstances)
            {
                string name = systemInstance.CimInstanceProperties.GetPropertyValueAs<string>("Name");
                string manufacturer = systemInstance.CimInstanceProperties.GetPropertyValueAs<string>("Manufacturer");
                string model = systemInstance.CimInstanceProperties.GetPropertyValueAs<string>("Model");
                systemInfo.Add((name, manufacturer, model));
            }

            return systemInfo;
        }

        /// <summary>
        /// Produces a report-group div holding an empty arrow div, a title div and the data div.
        /// When the data div is null, LINQ to XML ignores that null content, leaving only the arrow
        /// and the title.
        /// </summary>
        private static XElement CreateReportGroupDiv(string title, ISystemReportElement systemReportElement, bool localized)
        {
            return new XElement("div",
                new XAttribute("class", "report-group"),
                    new XElement("div",
                        new XAttribute("class", "arrow"),
                         string.Empty),
                    new XElement("div",
                        new XAttribute("class", "report-group-title"),
                         title),
                    CreateReportGroupDataDiv(systemReportElement, localized));
        }

        private static XElement CreateReportGroupDataDiv(ISystemReportElement systemReportElement, bool localized)
        {
            if (systemReportElement == null)
            {
                return null;
            }

            XElement div = new XElement("div", new XAttribute("class", "report-group-data"));

            // The ul is added only when there are entries, so an element without MoreInfo produces
            // no empty list.
            if (systemReportElement.MoreInfo.Any())
            {
                XElement ul = new XElement("ul");
                foreach (var info in systemReportElement.MoreInfo)
                {
                    ul.Add(CreateLiElement(info, localized));
                }
                div.Add(ul);
            }

            // Children come after the list, each rendered as a nested report group.
            XElement childrenDiv = ProcessChildren(systemReportElement, localized);

            if (childrenDiv != null)
            {
                div.Add(childrenDiv);
            }

            return div;
        }

        /// <summary>
        /// Returns null when there are no children, so the caller adds nothing. Otherwise it
        /// returns a plain div of child groups, each titled with the child's "Label: Value" text in
        /// the chosen language and built recursively through CreateReportGroupDiv.
        /// </summary>
        private static XElement ProcessChildren(ISystemReportElement systemReportElement, bool localized)
        {
            XElement childrenDiv = null;
            if (systemReportElement.Children.Any())
            {
                childrenDiv = new XElement("div");
                foreach (var child in systemReportElement.Children)
                {
                    var groupElementDiv = CreateReportGroupDiv(localized ? child.GetLocalized() : child.GetEnglish(), child, localized);
                    if (groupElementDiv != null)
                    {
                        childrenDiv.Add(groupElementDiv);
                    }
                }
            }
            return childrenDiv;
        }

        private static XElement CreateLiElement(ISystemReportElement systemReportElement, bool localized)
        {
            // The li holds the label as text followed by the value in a b element. XElement
            // escapes both as text content.
            var label = localized ? systemReportElement.LabelLocalized : systemReportElement.Label;
            var value = localized ? systemReportElement.ValueLocalized : systemReportElement.Value;

            return new XElement("li",
                 label,
                 new XElement("b", value));
        }

        /// <summary>
        /// Recursive text form. It writes the element's own "Label: Value" line, then one line per
        /// MoreInfo entry (each recursed in turn), then a blank line, then each child followed by a
        /// blank line. Trim removes the trailing newlines so that nesting does not pile up blank
        /// lines.
        /// </summary>
        private string SystemReportElementToString(ISystemReportElement item, bool localized)
        {
            var result = new StringBuilder();
            var label = localized ? item.GetLocalized() : item.GetEnglish();
            result.AppendLine(label);
            foreach (var info in item.MoreInfo)
            {
                result.AppendLine(SystemReportElementToString(info, localized));
            }

            if (item.Children.Any())
            {
                result.AppendLine();
                foreach (var child in item.Children)
                {
                    result.AppendLine(SystemReportElementToString(child, localized));
                    result.AppendLine();
                }
            }

            return result.ToString().Trim();
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Builds the content as an XElement tree and puts it into the embedded template text in
        /// place of its {{CONTENT}} placeholder. The sections appear in system, RST, hardware
        /// order.
        /// </summary>
        public async Task<string> GetHtml(bool localized = false)
        {
            await FillDataAsync();

            // If no manifest resource has this name, GetManifestResourceStream returns null and
            // the StreamReader constructor throws.
            var htmlResourceName = "RstMailService.Assets.SystemReportTemplate.html";

            XElement document = new XElement("div");

            // Group titles follow the localized flag, like the entries below them.
            var systemInformationDiv = CreateReportGroupDiv(localized ? _resourceFetcher.Fetch(ResourceKeys.Report_SystemInformation) : _resourceFetcher.FetchEnglish(ResourceKeys.Report_SystemInformation), _systemInformation, localized);
            var rstInformationDiv = CreateReportGroupDiv(localized ? _resourceFetcher.Fetch(ResourceKeys.Report_RstInformation) : _resourceFetcher.FetchEnglish(ResourceKeys.Report_RstInformation), _rstInformation, localized);
            var hardwareInformationDiv = CreateReportGroupDiv(localized ? _resourceFetcher.Fetch(ResourceKeys.Report_HardwareInformation) : _resourceFetcher.FetchEnglish(ResourceKeys.Report_HardwareInformation), _hardwareInformation, localized);

            document.Add(systemInformationDiv);
            document.Add(rstInformationDiv);
            document.Add(hardwareInformationDiv);

            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(htmlResourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                string result = reader.ReadToEnd();
                // Only the placeholder is replaced; the template text around it is returned
                // unchanged.
                result = result.Replace("{{CONTENT}}", document.ToString());
                return result;
            }
        }

        /// <summary>
        /// Produces the same three sections as GetHtml, separated by blank lines. The localized
        /// flag chooses between the English and localized texts throughout.
        /// </summary>
        public async Task<string> GetString(bool localized = false)
        {
            await FillDataAsync();

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(SystemReportElementToString(_systemInformation, localized));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(SystemReportElementToString(_rstInformation, localized));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(SystemReportElementToString(_hardwareInformation, localized));

            return stringBuilder.ToString().Trim();
        }

        #endregion Public Methods
    }
}
