// Stand-in for WMI (System.Management): Mono's assembly throws NotImplementedException and Linux has no WMI.
// It answers the three classes SpideTools asks for from this machine's real identity:
// Win32_BIOS.SerialNumber, Win32_Processor.ProcessorId and Win32_NetworkAdapterConfiguration (MacAddress, IPEnabled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementObject : IDisposable
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        /// <summary>
        /// A property not set through With throws KeyNotFoundException here, while WMI's indexer
        /// throws ManagementException for an unknown property.
        /// </summary>
        public object this[string name] => Properties[name].Value;

        internal ManagementObject With(string name, object value)
        {
            Properties[name] = new PropertyData { Value = value };
            return this;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementClass
    {
        private static readonly string[] ProcessorFields = { "vendor_id", "cpu family", "model", "stepping",
            "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };

        private readonly string name;

        public ManagementClass(string name)
        {
            this.name = name;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            // A class name outside the three cases gives an empty collection here, whereas WMI
            // throws ManagementException for an invalid class once the instances are enumerated.
            switch (name)
            {
                case "Win32_BIOS":
                    string serial;
                    try
                    {
                        serial = Read("/sys/class/dmi/id/product_serial");
                    }
                    catch (Exception)
                    {
                        serial = Read("/etc/machine-id");
                    }
                    instances.Add(new ManagementObject().With("SerialNumber", serial));
                    break;
                case "Win32_Processor":
                    IEnumerable<string[]> fields = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != "")
                        .Select(l => l.Split(new[] { ':' }, 2)).Where(f => f.Length == 2 && ProcessorFields.Contains(f[0].Trim()));
                    instances.Add(new ManagementObject().With("ProcessorId", string.Concat(fields.Select(f => f[1].Trim()))));
                    break;
                case "Win32_NetworkAdapterConfiguration":
                    foreach (string dir in Directory.GetDirectories("/sys/class/net").Where(d => Path.GetFileName(d) != "lo"))
                    {
                        instances.Add(new ManagementObject().With("MacAddress", Read(Path.Combine(dir, "address")))
                            .With("IPEnabled", Read(Path.Combine(dir, "operstate")) == "up"));
                    }
                    break;
            }
            return instances;
        }

        private static string Read(string path) => File.ReadAllText(path).Trim();
    }
}
