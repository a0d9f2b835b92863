/*
 * Builds the system report from the real CimHelper, ResourceFetcher and RstData and checks its
 * plain-text, localized and HTML output. For each test the constructor writes a JSON CIM
 * repository and a JSON RST data file to temporary files and publishes their paths in
 * CIM_REPOSITORY and RST_DATA. Dispose clears both variables, deletes the files and disposes the
 * shared CimHelper. Tests that need other data overwrite the RST file with WriteRstData before
 * calling CreateReport.
 */
using NLog;
using Newtonsoft.Json;
using RST.Data.SessionData;
using RstMailService.Report;
using RstMailServiceUtils.Cim;
using RstUtils;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RstMailService.Tests
{
    /// <summary>
    /// The report as the program joins it: the real CimHelper, ResourceFetcher and RstData, on
    /// files that each test writes.
    /// </summary>
    public class SystemReportTests : IDisposable
    {
        private readonly string _repository = Path.GetTempFileName();
        private readonly string _rstData = Path.GetTempFileName();
        private readonly CimHelper _cimHelper = new CimHelper(LogManager.CreateNullLogger());

        public SystemReportTests()
        {
            // Each CIM class name maps to an array holding one instance. The test expects, for
            // example, Caption and OSArchitecture joined as Operating system: Windows 10 Pro
            // 64-bit.
            File.WriteAllText(_repository, JsonConvert.SerializeObject(new
            {
                Win32_OperatingSystem = new[] { new { Caption = "Windows 10 Pro", OSArchitecture = "64-bit", Version = "10.0.19045", OSLanguage = 1031 } },
                Win32_ComputerSystem = new[] { new { Name = "PC-01", Manufacturer = "Contoso", Model = "Tower" } },
                Win32_Processor = new[] { new { Name = "Contoso CPU" } },
                Win32_BIOS = new[] { new { Manufacturer = "Contoso BIOS", SMBIOSBIOSVersion = "1.2" } },
            }));
            Environment.SetEnvironmentVariable("CIM_REPOSITORY", _repository);
            Environment.SetEnvironmentVariable("RST_DATA", _rstData);
            // A fake controller first, an actual one with two disks, and one whose type combines
            // actual and virtual with one disk.
            WriteRstData(
                new[]
                {
                    new { Id = 0, Name = "Fake", ControllerType = 4, VendorId = (ushort?)null, DeviceId = (ushort?)null, MajorDriverVersion = 1, BuildDriverVersion = 5 },
                    new { Id = 1, Name = "SATA", ControllerType = 1, VendorId = (ushort?)32902, DeviceId = (ushort?)10370, MajorDriverVersion = 17, BuildDriverVersion = 1009 },
                    new { Id = 2, Name = "Mixed", ControllerType = 3, VendorId = (ushort?)null, DeviceId = (ushort?)null, MajorDriverVersion = 18, BuildDriverVersion = 1 },
                },
                new[]
                {
                    new { ControllerId = 1, DiskAddressController = 1, DiskAddressPort = 2, Model = "HDD", State = 0, Usage = 1 },
                    new { ControllerId = 1, DiskAddressController = 1, DiskAddressPort = 3, Model = "SSD", State = 1, Usage = 2 },
                    new { ControllerId = 2, DiskAddressController = 2, DiskAddressPort = 0, Model = "HDD2", State = 0, Usage = 1 },
                });
        }

        public void Dispose()
        {
            _cimHelper.Dispose();
            Environment.SetEnvironmentVariable("CIM_REPOSITORY", null);
            Environment.SetEnvironmentVariable("RST_DATA", null);
            File.Delete(_repository);
            File.Delete(_rstData);
        }

        private void WriteRstData(object controllers, object disks)
        {
            // The controller and disk lists are typed as object so tests can pass anonymous arrays
            // of any shape, such as the fake-only list with no IDs or driver numbers. The single
            // system-info entry is what prints as LPM status: True.
            File.WriteAllText(_rstData, JsonConvert.SerializeObject(new { SystemInfoList = new[] { new { LPMStatus = true } }, ControllerList = controllers, DiskList = disks }));
        }

        private SystemReport CreateReport()
        {
            return new SystemReport(new RstData(), new ResourceFetcher(), _cimHelper);
        }

        /// <summary>
        /// The lines of a group's heading block, up to its first blank line.
        /// </summary>
        private static string HeadingBlock(string report, string heading)
        {
            // The block starts at the first ordinal match of the heading and ends at the first
            // blank line after it. When no blank line follows, as for the last group, the block
            // runs to the end of the report.
            var start = report.IndexOf(heading, StringComparison.Ordinal);
            var end = report.IndexOf(Environment.NewLine + Environment.NewLine, start, StringComparison.Ordinal);
            return end < 0 ? report.Substring(start) : report.Substring(start, end - start);
        }

        [Fact]
        public async Task GetString_PrintsTheThreeGroupsWithControllersAndDisks()
        {
            var report = await CreateReport().GetString();

            Assert.StartsWith("System information:", report);
            Assert.Contains("Operating system: Windows 10 Pro 64-bit", report);
            Assert.Contains("Operating system language: 1031", report);
            Assert.Contains("BIOS: Contoso BIOS 1.2", report);
            Assert.Contains("LPM status: True", report);
            Assert.Contains("Controller: SATA", report);
            Assert.Contains("Disk: Controller 1, Port 2" + Environment.NewLine + "Model: HDD", report);
        }

        [Fact]
        public async Task GetHtml_PutsTheGroupsIntoTheTemplate()
        {
            var html = await CreateReport().GetHtml();

            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.DoesNotContain("{{CONTENT}}", html);
            Assert.Contains("<div class=\"report-group-title\">Hardware information</div>", html);
            Assert.Contains("<div class=\"report-group-title\">Disk: Controller 1, Port 2</div>", html);
            Assert.Contains("<li>Model:<b>HDD</b></li>", html);
        }

        [Fact]
        public async Task DiskAddress_OfADisconnectedDiskIsNone()
        {
            var report = await CreateReport().GetString();

            // The SSD has State 1, while both HDDs have 0. Its address is expected as None for
            // controller and port even though the data gives controller 1, port 3.
            Assert.Contains("Disk: Controller None, Port None" + Environment.NewLine + "Model: SSD", report);
        }

        [Fact]
        public async Task DriverVersion_ComesFromTheFirstActualOrVirtualController_ElseNone()
        {
            // The fake controller (type 4) comes first, so the version is taken from SATA: major
            // 17 and build 1009 print as 17.0.0.1009, and the parts not in the data show as 0.
            // With only the fake controller left, None is printed.
            Assert.Contains("Driver version: 17.0.0.1009", await CreateReport().GetString());

            WriteRstData(new[] { new { Id = 0, Name = "Fake", ControllerType = 4 } }, new object[0]);
            Assert.Contains("Driver version: None", await CreateReport().GetString());
        }

        [Fact]
        public async Task ControllerDetails_TypeByExactMatch_IdsInHexOrLeftOut_DiskCountsPerController()
        {
            var report = await CreateReport().GetString();

            // Each controller's lines are cut out separately, so a line from one block cannot
            // satisfy an assertion about another.
            var fake = HeadingBlock(report, "Controller: Fake");
            var sata = HeadingBlock(report, "Controller: SATA");
            var mixed = HeadingBlock(report, "Controller: Mixed");
            Assert.Contains("Controller type: RAID, non-RAID or IRRT disks", fake);
            Assert.Contains("Controller type: SATA/PCIe RAID controller", sata);
            // Types 4 and 1 get names. Type 3 matches neither exactly and prints None.
            Assert.Contains("Controller type: None", mixed);
            // The IDs print in hex: 32902 is 0x8086 and 10370 is 0x2882. The fake controller's IDs
            // are null, so both lines are left out.
            Assert.Contains("Vendor ID: 0x8086" + Environment.NewLine + "Device ID: 0x2882", sata);
            Assert.DoesNotContain("Vendor ID", fake);
            Assert.DoesNotContain("Device ID", fake);
            // Counts are per controller: Fake has no disks, SATA holds HDD (Usage 1) and SSD
            // (Usage 2), and Mixed holds only HDD2.
            Assert.Contains("Non-SSD disks managed: 0" + Environment.NewLine + "SSDs recognized: 0", fake);
            Assert.Contains("Non-SSD disks managed: 1" + Environment.NewLine + "SSDs recognized: 1", sata);
            Assert.Contains("Non-SSD disks managed: 1" + Environment.NewLine + "SSDs recognized: 0", mixed);
        }

        [Fact]
        public async Task SecondCall_AddsNoDuplicateEntries()
        {
            var systemReport = CreateReport();
            var first = await systemReport.GetString();

            // A second call on the same instance must give identical text, which shows that
            // nothing from the first call is added again.
            Assert.Equal(first, await systemReport.GetString());
            var html = await systemReport.GetHtml();
            // First and last index agree only when the HDD item appears once. The closing tag in
            // the search keeps HDD2 from matching.
            Assert.Equal(html.IndexOf("<li>Model:<b>HDD</b>"), html.LastIndexOf("<li>Model:<b>HDD</b>"));
        }

        [Fact]
        public async Task GermanCulture_LocalizesOnlyTheLocalizedReport()
        {
            var culture = CultureInfo.CurrentUICulture;
            // The previous UI culture is restored in finally, so German does not carry over to
            // later tests even when an assertion fails.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                var systemReport = CreateReport();
                // The same instance gives German text when passed true, while GetHtml stays
                // English. The assertions check that neither language leaks into the other output.
                var localized = await systemReport.GetString(true);
                var englishHtml = await systemReport.GetHtml();

                Assert.StartsWith("Systeminformationen:", localized);
                Assert.Contains("Datenträger: Controller Keine, Anschluss Keine" + Environment.NewLine + "Modell: SSD", localized);
                Assert.Contains("<div class=\"report-group-title\">System information</div>", englishHtml);
                Assert.Contains("<li>Model:<b>HDD</b></li>", englishHtml);
                Assert.DoesNotContain("Systeminformationen", englishHtml);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
