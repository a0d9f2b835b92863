// Stand-in for the WMI session of Microsoft.Management.Infrastructure, which needs Windows' WMI.
// Instances come from the JSON repository file named by CIM_REPOSITORY: an object mapping a
// class name to an array of instances, each an object of property names and values.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Management.Infrastructure.Options;

namespace Microsoft.Management.Infrastructure
{
    public class CimSession : IDisposable
    {
        private const string RepositoryVariable = "CIM_REPOSITORY";

        private CimSession()
        {
        }

        /// <summary>
        /// The computer name and options are ignored: the repository file is the only source.
        /// </summary>
        public static CimSession Create(string computerName, CimSessionOptions sessionOptions)
        {
            return new CimSession();
        }

        /// <summary>
        /// The namespace is ignored. An unset repository or an unknown class gives no instances.
        /// </summary>
        public IEnumerable<CimInstance> EnumerateInstances(string namespaceName, string className)
        {
            var instances = LoadRepository()?[className] as JArray;
            if (instances == null)
            {
                return Enumerable.Empty<CimInstance>();
            }

            return instances.Select(i => i as JObject ?? throw new CimException($"An instance of {className} is not an object"))
                .Select(i => new CimInstance(className, i.Properties().Select(ToCimProperty))).ToList();
        }

        /// <summary>
        /// "Delete" removes the instance from the repository and "Change" sets each in-parameter
        /// as its property; both write the file back and return 0.
        /// </summary>
        public CimMethodResult InvokeMethod(CimInstance instance, string methodName, CimMethodParametersCollection methodParameters)
        {
            var repository = LoadRepository() ?? new JObject();
            var name = instance.CimInstanceProperties["Name"]?.Value?.ToString();
            var stored = (repository[instance.ClassName] as JArray)?.Cast<JObject>().FirstOrDefault(i => (string)i["Name"] == name);
            if (stored == null)
            {
                throw new CimException($"{instance.ClassName} '{name}' not found");
            }

            switch (methodName)
            {
                case "Delete":
                    stored.Remove();
                    break;
                case "Change":
                    foreach (var parameter in methodParameters.Where(p => p.Flags.HasFlag(CimFlags.In)))
                    {
                        stored[parameter.Name] = parameter.Value == null ? JValue.CreateNull() : JToken.FromObject(parameter.Value);
                    }
                    break;
                default:
                    throw new CimException($"Method {methodName} is not supported");
            }

            File.WriteAllText(Environment.GetEnvironmentVariable(RepositoryVariable), repository.ToString());
            return new CimMethodResult(CimMethodParameter.Create("ReturnValue", 0u, CimFlags.Out));
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Null when CIM_REPOSITORY is unset; throws CimException when the file can't be read or
        /// parsed.
        /// </summary>
        private static JObject LoadRepository()
        {
            var path = Environment.GetEnvironmentVariable(RepositoryVariable);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                return JObject.Parse(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                throw new CimException($"Reading the repository {path} failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Strings stay strings, whole numbers become UInt32 as CIM's uint32, true/false bool.
        /// </summary>
        private static CimProperty ToCimProperty(JProperty property)
        {
            switch (property.Value.Type)
            {
                case JTokenType.Null:
                    return new CimProperty(property.Name, null);
                case JTokenType.String:
                    return new CimProperty(property.Name, (string)property.Value);
                case JTokenType.Boolean:
                    return new CimProperty(property.Name, (bool)property.Value);
                case JTokenType.Integer:
                    try
                    {
                        return new CimProperty(property.Name, (uint)property.Value);
                    }
                    catch (OverflowException ex)
                    {
                        throw new CimException($"{property.Name} is out of the uint32 range", ex);
                    }
                default:
                    throw new CimException($"{property.Name} has an unsupported value");
            }
        }
    }
}
