using NLog;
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
            Assert.Equal(1033u, instances[0].CimInstanceProperties.GetPropertyValueAs<uint>("OSLanguage"));

            File.WriteAllText(_repository, "not json");
            Assert.Empty(await _cimHelper.EnumerateOsInstancesAsync());
        }
    }
}
