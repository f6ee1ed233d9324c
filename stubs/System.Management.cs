// Stand-in for System.Management (WMI, a Windows service): the searcher, class and object members Program.cs calls.
// There is no WMI here, so every query returns no instances.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
        public PropertyData this[string name] => properties[name];
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
        public object this[string name] => Properties[name].Value;
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects = new List<ManagementObject>();
        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementClass
    {
        public ManagementClass(string path) { }
        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection();
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string query) { }
        public ManagementObjectCollection Get() => new ManagementObjectCollection();
    }
}
