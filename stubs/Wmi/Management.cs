// Stand-in for Windows Management Instrumentation (the framework's System.Management, which Mono
// does not implement), with only what USBlib.UsingWmi calls. It knows one class,
// Win32_PnPSignedDriver: the USB devices that are plugged in, read from the file devices.txt in
// the folder that the environment variable BOARDS names, one a line, Name=Value pairs split by
// tabs. Without that file no device is plugged in.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly String Query;

        public ManagementObjectSearcher(String queryString)
        {
            Query = queryString;
        }

        /// <summary>The instances of the queried class, each with the selected properties.</summary>
        public ManagementObjectCollection Get()
        {
            Match Select = Regex.Match(Query, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)", RegexOptions.IgnoreCase);
            String Devices = Path.Combine(Environment.GetEnvironmentVariable("BOARDS") ?? "", "devices.txt");
            List<ManagementBaseObject> Found = new List<ManagementBaseObject>();
            if (!Select.Groups[2].Value.Equals("Win32_PnPSignedDriver", StringComparison.OrdinalIgnoreCase) || !File.Exists(Devices))
                return new ManagementObjectCollection(Found);

            String[] Names = Select.Groups[1].Value.Split(',').Select(Name => Name.Trim()).ToArray();
            foreach (String Line in File.ReadAllLines(Devices).Where(Line => Line.Trim() != ""))
            {
                ManagementBaseObject Device = new ManagementBaseObject();
                foreach (String[] Pair in Line.Split('\t').Select(Pair => Pair.Split(new[] { '=' }, 2)))
                    if (Names.Contains("*") || Names.Contains(Pair[0], StringComparer.OrdinalIgnoreCase))
                        Device.Properties[Pair[0]] = Pair[1];
                Found.Add(Device);
            }
            return new ManagementObjectCollection(Found);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> Objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> Objects)
        {
            this.Objects = Objects;
        }

        public IEnumerator GetEnumerator()
        {
            return Objects.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<String, Object> Properties = new Dictionary<String, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The value of a property; null when the instance has none.</summary>
        public Object this[String propertyName]
        {
            get
            {
                Object Value;
                Properties.TryGetValue(propertyName, out Value);
                return Value;
            }
        }
    }
}
