// A plain stand-in for WMI, a Windows service: answers "SELECT ... FROM Class"
// from the instances in the file named by WMI_REPOSITORY.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private String query;

        public ManagementObjectSearcher(String query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            // This stub accepts only SELECT ... FROM Class and throws ArgumentException on a WHERE
            // clause. It also ignores the selected property list, whereas WMI filters by WHERE and
            // returns only the selected properties.
            Match m = Regex.Match(query, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            List<ManagementObject> l = new List<ManagementObject>();
            foreach (String line in File.ReadAllLines(Environment.GetEnvironmentVariable("WMI_REPOSITORY")))
            {
                String[] f = line.Split('\t');
                if (f[0].Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    l.Add(new ManagementObject(f));
                }
            }
            return l;
        }
    }

    public class ManagementObject
    {
        public Dictionary<String, PropertyData> Properties = new Dictionary<String, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(String[] fields)
        {
            for (int i = 1; i < fields.Length; i++)
            {
                String[] nv = fields[i].Split('=', 2);
                Properties[nv[0]] = new PropertyData(nv.Length < 2 ? null : nv[1]);
            }
        }
    }

    public class PropertyData
    {
        public Object Value;
        public bool IsArray;

        public PropertyData(String text)
        {
            IsArray = text != null && text.StartsWith("{") && text.EndsWith("}");
            Value = !IsArray ? text : text == "{}" ? new String[0] : text.Substring(1, text.Length - 2).Split(',');
        }
    }
}
