// Stand-in for Windows Management Instrumentation (System.Management), which Mono does not implement.
// It answers WMI queries from the text file named by the environment variable WMI_DATA:
//   blank lines and lines starting with # are skipped;
//   [namespace:ClassName] starts one instance of that class, e.g. [root\cimv2:Win32_Processor];
//   Name=Value gives it a property as text; {68,69,0} is a ushort[] and {} an empty one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A property the instance lacks reads as null.</summary>
        public object this[string propertyName] => Properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string query) : this(@"root\cimv2", query)
        {
        }

        public ManagementObjectSearcher(string scope, string query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// Reads the WMI_DATA file anew and returns, in file order, the instances of the class named
        /// after FROM in the query that stand in this searcher's namespace.
        /// </summary>
        public List<ManagementObject> Get()
        {
            string path = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("WMI_DATA is not set, so there is no WMI data file to read");
            string className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;

            var result = new List<ManagementObject>();
            ManagementObject current = null;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string[] parts = line.Substring(1, line.Length - 2).Split(new[] { ':' }, 2);
                    bool wanted = parts.Length == 2
                        && string.Equals(parts[0], scope, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(parts[1], className, StringComparison.OrdinalIgnoreCase);
                    current = wanted ? new ManagementObject() : null;
                    if (wanted) result.Add(current);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (current == null || equals < 0) continue;
                string value = line.Substring(equals + 1);
                current.Properties[line.Substring(0, equals).Trim()] = value.StartsWith("{") && value.EndsWith("}")
                    ? (object)value.Trim('{', '}').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => ushort.Parse(n.Trim())).ToArray()
                    : value;
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
