/*
 * Queries and changes the local machine through one CIM session over DCOM, which is created on
 * first use and closed by Dispose. Every public method goes through EnumerateCimInstancesAsync,
 * which lists all instances of one class in root\CIMV2 and retries on CimException. The service
 * methods first find a Win32_Service by exact name through GetServiceInstanceAsync. They then
 * invoke its Delete or Change method, or read its PathName. The enumerate methods hand the listed
 * instances to the caller.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RstMailServiceUtils.Cim
{
    public class CimHelper : ICimHelper, IDisposable
    {
        public const string Cimv2Namespace = @"root\CIMV2";
        public const string StorageNamespace = @"root\Microsoft\Windows\Storage";

        private const string ComputerName = "localhost";
        private const string SystemInstanceClass = "Win32_ComputerSystem";
        private const string OSInstanceClass = "Win32_OperatingSystem";
        private const string CpuInstanceClass = "Win32_Processor";
        private const string BiosInstanceClass = "Win32_BIOS";
        private const string ServiceClass = "Win32_Service";
        private const string UserAccountClass = "Win32_UserAccount";
        private readonly ILogger _logger;

        private CimSession _cimSession;

        /// <summary>
        /// Created lazily on first access, so constructing a CimHelper opens no connection.
        /// </summary>
        private CimSession CimSession => _cimSession ?? (_cimSession = CreateLocalSession());

        private bool disposedValue = false;

        public CimHelper(ILogger logger)
        {
            _logger = logger;
        }

        public async Task<IEnumerable<CimInstance>> EnumerateSystemInstancesAsync()
        {
            return await EnumerateCimInstancesAsync(SystemInstanceClass);
        }

        public async Task<IEnumerable<CimInstance>> EnumerateOsInstancesAsync()
        {
            return await EnumerateCimInstancesAsync(OSInstanceClass);
        }

        public async Task<IEnumerable<CimInstance>> EnumerateCpuInstancesAsync()
        {
            return await EnumerateCimInstancesAsync(CpuInstanceClass);
        }

        public async Task<IEnumerable<CimInstance>> EnumerateBiosInstancesAsync()
        {
            return await EnumerateCimInstancesAsync(BiosInstanceClass);
        }

        public async Task<IEnumerable<CimInstance>> EnumerateUserAccountsAsync()
        {
            return await EnumerateCimInstancesAsync(UserAccountClass);
        }

        public async Task RemoveServiceAsync(string serviceName)
        {
            var serviceInstance = await GetServiceInstanceAsync(serviceName);
            if (serviceInstance != null)
            {
                // Delete is invoked with no parameters. The WMI return code is only logged, so a
                // nonzero code shows up in the log and not as an exception.
                var result = CimSession.InvokeMethod(serviceInstance, "Delete", null);
                _logger.Info("Deleting service {0} result {1}", serviceName, result.ReturnValue.Value.ToString());
            }
        }

        public async Task ChangeServicePathAsync(string serviceName, string newPath)
        {
            var serviceInstance = await GetServiceInstanceAsync(serviceName);
            if (serviceInstance != null)
            {
                var parameters = new CimMethodParametersCollection();
                // Change receives only the PathName input parameter. Its return code is logged,
                // not checked.
                parameters.Add(CimMethodParameter.Create("PathName", newPath, CimFlags.In));

                var result = CimSession.InvokeMethod(serviceInstance, "Change", parameters);
                _logger.Info("Changing service '{0}' path result: {1}", serviceName, result.ReturnValue.Value.ToString());
            }
        }

        public async Task<string> GetServicePathAsync(string serviceName)
        {
            var service = await GetServiceInstanceAsync(serviceName);
            if (service != null)
            {
                // Null when the instance has no PathName value. The empty string below is returned
                // only when the service is not found.
                return service.CimInstanceProperties?["PathName"]?.Value?.ToString();
            }
            else
            {
                _logger.Warn("Service '{0}' not found", serviceName);
                return string.Empty;
            }
        }

        /// <summary>
        /// Enumerates every service and matches the Name exactly, case-sensitive; returns null when
        /// no service matches. The other instances are disposed here.
        /// </summary>
        private async Task<CimInstance> GetServiceInstanceAsync(string serviceName)
        {
            var serviceInstances = await EnumerateCimInstancesAsync(ServiceClass);
            var serviceInstance = serviceInstances
                .Where(i => i.CimInstanceProperties?["Name"]?.Value?.ToString() == serviceName)
                .FirstOrDefault();
            foreach (var instance in serviceInstances.Where(i => i != serviceInstance))
            {
                instance.Dispose();
            }
            return serviceInstance;
        }

        private CimSession CreateLocalSession()
        {
            // DCOM session options with a 15-second timeout on the session's operations.
            CimSessionOptions options = new DComSessionOptions
            {
                Timeout = TimeSpan.FromSeconds(15),
            };

            return CimSession.Create(ComputerName, options);
        }

        private async Task<IEnumerable<CimInstance>> EnumerateCimInstancesAsync(string className)
        {
            // At most three attempts are made. Each CimException is logged and then blocks the
            // thread for 5 seconds, so a class that keeps failing costs about 15 seconds before an
            // empty sequence is returned.
            var retries = 3;
            while (retries > 0)
            {
                try
                {
                    // ToList runs the whole enumeration inside Task.Run. This keeps the blocking
                    // query off the caller's thread, and any CimException from it is raised inside
                    // this try. The method returns on the first success.
                    return await Task.Run(() => CimSession.EnumerateInstances(Cimv2Namespace, className).ToList());
                }
                catch (CimException cimException)
                {
                    _logger.Error(cimException, $"Enumerating {className} failed with error: {cimException.Message}. Retrying...");
                    Thread.Sleep(5000);
                    retries--;
                }
            }

            // Reached only after all three attempts failed, so callers get an empty sequence
            // instead of an exception. Exceptions other than CimException propagate.
            return Enumerable.Empty<CimInstance>();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Tests the field and not the property, because reading the property would open a
                // session just to close it.
                if (disposing && _cimSession != null)
                {
                    CimSession.Close();
                    CimSession.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
