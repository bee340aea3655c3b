// Stand-in for WMI (System.Management) where WMI is absent: Win32_Process is read from /proc.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            var processes = new ManagementObjectCollection();
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                uint processId;
                if (!uint.TryParse(Path.GetFileName(directory), out processId)) continue;
                string[] arguments;
                try { arguments = File.ReadAllText(directory + "/cmdline").TrimEnd('\0').Split('\0'); }
                catch (IOException) { continue; }
                // Unlike WMI, which runs the whole WQL query, this stub only checks whether the
                // query text contains Name='<executable file name>' and fills just ProcessId and
                // CommandLine.
                if (query.IndexOf("Name='" + Path.GetFileName(arguments[0]) + "'", StringComparison.OrdinalIgnoreCase) >= 0)
                    processes.Add(new ManagementObject { { "ProcessId", processId }, { "CommandLine", string.Join(" ", arguments) } });
            }
            return processes;
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class ManagementObject : Dictionary<string, object>, IDisposable
    {
        public void Dispose() { }
    }
}
