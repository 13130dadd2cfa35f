// Stand-in for System.Management.ManagementObjectSearcher (WMI) on Mono: runs the WQL query
// "SELECT * FROM <class> [WHERE <property> = <value> | <property> LIKE <pattern> [AND ...]]"
// over the objects MachineState reads from this machine.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// The scope is ignored here; System.Management queries the WMI namespace it names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(queryString, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
                throw new NotSupportedException("Query not understood: " + queryString);
            IEnumerable<ManagementObject> objects = MachineState.Objects(query.Groups[1].Value);
            if (query.Groups[2].Success)
            {
                foreach (string condition in Regex.Split(query.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    objects = objects.Where(Condition(condition)).ToList();
                }
            }
            return new ManagementObjectCollection(objects.ToList());
        }

        private static Func<ManagementObject, bool> Condition(string condition)
        {
            Match term = Regex.Match(condition, @"^\s*(\w+)\s*(=|LIKE)\s*(""[^""]*""|'[^']*'|\S+)\s*$", RegexOptions.IgnoreCase);
            if (!term.Success)
                throw new NotSupportedException("Condition not understood: " + condition);
            string property = term.Groups[1].Value;
            string value = term.Groups[3].Value.Trim('"', '\'');
            if (term.Groups[2].Value == "=")
                return o => string.Equals(o.Value(property)?.ToString(), value, StringComparison.OrdinalIgnoreCase);
            // Brackets are matched literally here, while WQL's LIKE reads [ ] as a character set.
            Regex like = new Regex("^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return o => o.Value(property) != null && like.IsMatch(o.Value(property).ToString());
        }

        public void Dispose()
        {
        }
    }
}
