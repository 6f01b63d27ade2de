// A small working stand-in for WMI (System.Management), for Mono on Linux: Mono's own
// ManagementObjectSearcher throws NotImplementedException, and NuGet's System.Management is
// Windows-only. It holds only what the custom actions call, and answers a query on the one class
// they ask for, Win32_ComputerSystem, with the user this process runs as, written DOMAIN\name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementObject[] objects;

        internal ManagementObjectCollection(ManagementObject[] objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        // The stand-in holds no WMI handles, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : Component
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            string queryString = query.QueryString;
            string className = queryString.Substring(queryString.LastIndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();
            if (!className.Equals("Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This WMI stand-in answers only Win32_ComputerSystem, not " + className);
            }
            var computerSystem = new Dictionary<string, object>
            {
                { "UserName", Environment.UserDomainName + @"\" + Environment.UserName },
            };
            return new ManagementObjectCollection(new[] { new ManagementObject(computerSystem) });
        }
    }
}
