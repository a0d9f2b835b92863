// Stand-in for the instance, property, method and option types of
// Microsoft.Management.Infrastructure, which needs Windows' WMI; CimSession fills them from its
// repository file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Management.Infrastructure.Generic;

namespace Microsoft.Management.Infrastructure
{
    public class CimInstance : IDisposable
    {
        internal CimInstance(string className, IEnumerable<CimProperty> properties)
        {
            ClassName = className;
            CimInstanceProperties = new CimKeyedCollection<CimProperty>(properties.ToDictionary(p => p.Name));
        }

        /// <summary>
        /// The real CimInstance gives its class name through CimSystemProperties.ClassName, not a
        /// property of its own.
        /// </summary>
        internal string ClassName { get; }

        public CimKeyedCollection<CimProperty> CimInstanceProperties { get; }

        /// <summary>
        /// An instance read from the repository file holds no native handle, so there is nothing
        /// to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Unlike the real CimProperty, this has only Name and Value, with no CimType or Flags, and
    /// Value can't be set.
    /// </summary>
    public class CimProperty
    {
        internal CimProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class CimException : Exception
    {
        internal CimException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The real CimFlags has many more members, and its In and Out are not 1 and 2.
    /// </summary>
    [Flags]
    public enum CimFlags
    {
        In = 1,
        Out = 2,
    }

    public class CimMethodParameter
    {
        private CimMethodParameter(string name, object value, CimFlags flags)
        {
            Name = name;
            Value = value;
            Flags = flags;
        }

        public string Name { get; }

        public object Value { get; }

        public CimFlags Flags { get; }

        public static CimMethodParameter Create(string name, object value, CimFlags flags)
        {
            return new CimMethodParameter(name, value, flags);
        }
    }

    public class CimMethodParametersCollection : List<CimMethodParameter>
    {
    }

    public class CimMethodResult
    {
        internal CimMethodResult(CimMethodParameter returnValue)
        {
            ReturnValue = returnValue;
        }

        public CimMethodParameter ReturnValue { get; }
    }
}

namespace Microsoft.Management.Infrastructure.Generic
{
    /// <summary>
    /// Items by key; the indexer gives null for a missing key.
    /// </summary>
    public class CimKeyedCollection<T> : IEnumerable<T> where T : class
    {
        private readonly IDictionary<string, T> _items;

        internal CimKeyedCollection(IDictionary<string, T> items)
        {
            _items = items;
        }

        public T this[string key] => _items.TryGetValue(key, out var item) ? item : null;

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Microsoft.Management.Infrastructure.Options
{
    public class CimSessionOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class DComSessionOptions : CimSessionOptions
    {
    }
}
