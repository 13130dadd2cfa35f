// Stand-in for System.Management.ManagementBaseObject, ManagementObject and ManagementObjectCollection (WMI) on
// Mono: a WMI object is its class's properties by name (names are case-insensitive, as in WMI).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            foreach (KeyValuePair<string, object> property in properties)
                this.properties[property.Key] = property.Value;
        }

        /// <summary>
        /// An unknown property throws a KeyNotFoundException here; System.Management throws a
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => properties[propertyName];

        internal object Value(string propertyName) => properties.TryGetValue(propertyName, out object value) ? value : null;
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose()
        {
        }
    }
}
