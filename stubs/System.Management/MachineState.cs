// Stand-in for the WMI provider behind System.Management on Mono: the instances of the WMI classes the code
// queries, read from this machine's state.
//  - Win32_PnPEntity: the serial ports, i.e. the links named COM<n> in the current directory (Mono's SerialPort
//    opens a port name such as "COM7" relative to it). The name of the file a link points to is read as the
//    port's Windows device id with '#' for '\', as Windows writes device paths: COM7 -> USB#VID_0483&PID_EE96#1
//    (itself a link to the terminal) gives DeviceID USB\VID_0483&PID_EE96\1 and Caption "USB Serial Device (COM7)".
//  - Win32_Process: the processes in /proc (Name is the process name, /proc/<pid>/comm).
//  - Win32_UserAccount: the accounts in /etc/passwd (Disabled when the login shell is nologin or false).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class MachineState
    {
        private const string PortsClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        internal static IEnumerable<ManagementObject> Objects(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_pnpentity": return SerialPorts();
                case "win32_process": return Processes();
                case "win32_useraccount": return UserAccounts();
                default: throw new NotSupportedException("WMI class not provided: " + className);
            }
        }

        private static IEnumerable<ManagementObject> SerialPorts()
        {
            foreach (string path in Directory.GetFileSystemEntries(Environment.CurrentDirectory, "COM*"))
            {
                string name = Path.GetFileName(path);
                string target = LinkTarget(path);
                if (!Regex.IsMatch(name, @"^COM\d+$") || target == null)
                    continue;
                string deviceId = Path.GetFileName(target).Replace('#', '\\');
                string caption = (deviceId.StartsWith("USB\\", StringComparison.OrdinalIgnoreCase) ? "USB Serial Device" : "Communications Port") + " (" + name + ")";
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    { "Caption", caption }, { "Name", caption }, { "DeviceID", deviceId }, { "PNPDeviceID", deviceId },
                    { "ClassGuid", PortsClassGuid }, { "PNPClass", "Ports" }
                });
            }
        }

        private static IEnumerable<ManagementObject> Processes()
        {
            List<ManagementObject> processes = new List<ManagementObject>();
            foreach (string path in Directory.GetDirectories("/proc").Where(p => Regex.IsMatch(Path.GetFileName(p), @"^\d+$")))
            {
                try
                {
                    string name = File.ReadAllText(Path.Combine(path, "comm")).TrimEnd('\n');
                    processes.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "Name", name }, { "Caption", name }, { "ProcessId", uint.Parse(Path.GetFileName(path)) }
                    }));
                }
                catch (IOException)
                {
                    // the process ended while the list was read
                }
            }
            return processes;
        }

        private static IEnumerable<ManagementObject> UserAccounts()
        {
            foreach (string line in File.ReadAllLines("/etc/passwd"))
            {
                string[] fields = line.Split(':');
                if (fields.Length < 7)
                    continue;
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    { "Name", fields[0] }, { "Caption", Environment.MachineName + "\\" + fields[0] }, { "Domain", Environment.MachineName },
                    { "FullName", fields[4].Split(',')[0] }, { "LocalAccount", true },
                    { "Disabled", fields[6].EndsWith("nologin") || fields[6].EndsWith("false") }
                });
            }
        }

        private static string LinkTarget(string path)
        {
            byte[] buffer = new byte[4096];
            long length = (long)readlink(path, buffer, (IntPtr)buffer.Length);
            return length > 0 ? Encoding.UTF8.GetString(buffer, 0, (int)length) : null;
        }
    }
}
