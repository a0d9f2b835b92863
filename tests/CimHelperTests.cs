using NLog;
using RstMailServiceUtils;
using RstMailServiceUtils.Cim;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The stand-ins read their files from environment variables, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RstMailService.Tests
{
    public class CimHelperTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file at once; every test overwrites it before its first
        /// call.
        /// </summary>
        private readonly string _repository = Path.GetTempFileName();
        private readonly CimHelper _cimHelper = new CimHelper(LogManager.CreateNullLogger());

        public CimHelperTests()
        {
            Environment.SetEnvironmentVariable("CIM_REPOSITORY", _repository);
        }

        public void Dispose()
        {
            _cimHelper.Dispose();
            Environment.SetEnvironmentVariable("CIM_REPOSITORY", null);
            File.Delete(_repository);
        }

        [Fact]
        public async Task EnumerateOsInstancesAsync_ListsTheRepositoryInstances_AndNoneWhenItIsUnreadable()
        {
            File.WriteAllText(_repository, "{ \"Win32_OperatingSystem\": [ { \"Caption\": \"Windows 10 Pro\", \"OSLanguage\": 1033 }, { \"Caption\": \"Windows 11 Pro\" } ] }");

            var instances = (await _cimHelper.EnumerateOsInstancesAsync()).ToList();

            Assert.Equal(new[] { "Windows 10 Pro", "Windows 11 Pro" }, instances.Select(i => i.CimInstanceProperties.GetPropertyValueAs<string>("Caption")));
            // JSON integers reach the instance as uint, so OSLanguage compares with 1033u; the
            // second instance lacks the property.
            Assert.Equal(1033u, instances[0].CimInstanceProperties.GetPropertyValueAs<uint>("OSLanguage"));

            File.WriteAllText(_repository, "not json");
            Assert.Empty(await _cimHelper.EnumerateOsInstancesAsync());
        }

        [Fact]
        public async Task EnumerateUserAccountsAsync_ListsTheAccounts()
        {
            File.WriteAllText(_repository, "{ \"Win32_UserAccount\": [ { \"Name\": \"Administrator\" }, { \"Name\": \"alice\" } ] }");

            var accounts = await _cimHelper.EnumerateUserAccountsAsync();

            Assert.Equal(new[] { "Administrator", "alice" }, accounts.Select(i => i.CimInstanceProperties.GetPropertyValueAs<string>("Name")));
        }

        [Fact]
        public async Task ServicePath_IsReadChanged_AndEmptyOnceTheServiceIsRemoved()
        {
            File.WriteAllText(_repository, "{ \"Win32_Service\": [ { \"Name\": \"Spooler\", \"PathName\": \"spoolsv.exe\" }, { \"Name\": \"RstMailService\", \"PathName\": \"old.exe\" } ] }");

            Assert.Equal("old.exe", await _cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME));

            await _cimHelper.ChangeServicePathAsync(MailServiceConsts.SERVICE_NAME, "new.exe");
            Assert.Equal("new.exe", await _cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME));

            await _cimHelper.RemoveServiceAsync(MailServiceConsts.SERVICE_NAME);
            Assert.Equal(string.Empty, await _cimHelper.GetServicePathAsync(MailServiceConsts.SERVICE_NAME));
            Assert.Equal("spoolsv.exe", await _cimHelper.GetServicePathAsync("Spooler"));
        }
    }
}
