/*
 * Contract for local CIM operations. It covers reading, repointing and deleting a Windows service
 * by name, and listing user account, BIOS, processor, operating system and computer system
 * instances, plus Dispose to release the session.
 */
using Microsoft.Management.Infrastructure;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RstMailServiceUtils.Cim
{
    public interface ICimHelper
    {
        Task<string> GetServicePathAsync(string serviceName);

        Task ChangeServicePathAsync(string serviceName, string newPath);

        Task RemoveServiceAsync(string serviceName);

        Task<IEnumerable<CimInstance>> EnumerateUserAccountsAsync();

        Task<IEnumerable<CimInstance>> EnumerateBiosInstancesAsync();

        Task<IEnumerable<CimInstance>> EnumerateCpuInstancesAsync();

        Task<IEnumerable<CimInstance>> EnumerateOsInstancesAsync();

        Task<IEnumerable<CimInstance>> EnumerateSystemInstancesAsync();

        void Dispose();
    }
}
