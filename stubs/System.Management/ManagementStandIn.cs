// Stand-in for WMI (System.Management), which Mono does not implement: only what
// Utility.StopIMailService calls. The machine's services are the keys under
// SYSTEM\CurrentControlSet\Services of the (Mono) registry, each with a State value
// ("Running" or "Stopped"). A query returns one object for each service that its name='...'
// terms name and that has a key there; StopService marks that service stopped in its key.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    /// <summary>
    /// Reads the registry instead of querying a WMI namespace. The searcher ignores its scope, its
    /// connection options and every part of the query except its name terms. Dispose does nothing,
    /// and InvokeMethod returns 0, the success code, without looking at the service's State.
    /// </summary>
    public enum ImpersonationLevel
    {
        Default,
        Anonymous,
        Identify,
        Impersonate,
        Delegate
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation;
        public string Username;
        public string Password;
    }

    public class ManagementScope
    {
        public readonly string Path;
        public readonly ConnectionOptions Options = new ConnectionOptions();

        public ManagementScope(string path)
        {
            Path = path;
        }
    }

    public class ObjectQuery
    {
        public readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementObject
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        public readonly string Name;

        internal ManagementObject(string name)
        {
            Name = name;
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "StopService")
                throw new NotSupportedException("The WMI stand-in knows only StopService, not " + methodName);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + Name, true))
            {
                key.SetValue("State", "Stopped");
                key.Flush();
            }
            return 0u;
        }

        internal static bool Exists(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
                return key != null;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (Match m in Regex.Matches(query.QueryString, @"name\s*=\s*'([^']*)'", RegexOptions.IgnoreCase))
            {
                string name = m.Groups[1].Value;
                if (ManagementObject.Exists(name))
                    found.Add(new ManagementObject(name));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }
}
