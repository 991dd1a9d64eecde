/*
 * A command-line helper that first checks args[0] by deriving a 16-byte PBKDF2 value and comparing
 * its hex form to a fixed string. It returns silently on a mismatch or when fewer than two
 * arguments are given. args[1] then picks a mode: run WMI queries read as line triples from
 * standard input, or print the current UTC time or this process's UTC start time as yyyy-MM-dd
 * HH:mm:ss. An unknown mode prints nothing.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace os
{
    class Win
    {
        static void Main(string[] args)
        {
            // args[0]    password
            // args[1]    "wmi", "nowUtcDateTime" or "currentProcessStartTime"
            if (args.Length < 2)
            {
                return;
            }
            // Set before any output, so non-ASCII text in WMI values reaches the caller as UTF-8.
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            Win w = new Win();
            // The comparison is case-sensitive, and BitConverter emits uppercase hex, so the
            // constant must stay uppercase.
            if( ! w.pbkdf2(args[0]).Equals("1C29CEBF9B621AB3C9497EA4626E0710") )
            {
                return;
            }

            if (args[1].Equals("wmi"))
            {
                w.wmi();
            }
            else if (args[1].Equals("nowUtcDateTime"))
            {
                w.nowUtcDateTime();
            }
            else if (args[1].Equals("currentProcessStartTime"))
            {
                w.currentProcessStartTime();
            }
            else
            {
            }
        }


        private void wmi()
        {
            List<String> l = readStdInput();
            // Each query takes three lines: echo text, query and property name. The cnt + 2 bound
            // drops an incomplete trailing group, so 7 lines run two queries and ignore the last
            // line.
            for (int cnt = 0; cnt + 2 < l.Count; cnt += 3)
            {
                oneCmd(l[cnt], l[cnt + 1], l[cnt + 2]);
            }
        }

        private List<String> readStdInput()
        {
            List<String> l = new List<string>();
            String str;
            // Reading stops at end of stream or at the marker line, and the marker itself is not
            // kept.
            while ((str = Console.ReadLine()) != null && !str.Equals("# ghi input end"))
            {
                l.Add(str);
            }
            return l;
        }

        private void oneCmd(String echo, String wmiQuery, String propertyName)
        {
            // The echo line marks where each query's results begin. On failure, an empty line
            // stands in for the results and the message goes to stderr.
            Console.WriteLine(echo);
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    // Prints one line per matching object, so zero matches leave only the echo
                    // line.
                    Console.WriteLine(propertyValToString(managementObject.Properties[propertyName]));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.Error.WriteLine("C# Exception (" + echo + "): " + e.Message);
            }
        }


        private String propertyValToString(PropertyData propertyData)
        {
            Object o = propertyData.Value;
            if( o == null)
            {
                return "";
            }
            // Elements are joined with ", " and the final two characters are cut. For {1, 2}, "1,
            // 2, " becomes "1, 2". An empty array stays "" through the length check.
            if (propertyData.IsArray)
            {
                String str = "";
                foreach (Object o2 in (Array) o)
                {
                    str += o2.ToString() + ", ";
                }

                if (str.Length < 2)
                {
                    return str;
                }
                return str.Substring(0, str.Length - 2);
            }
            else
            {
                return o.ToString();
            }
        }

        private void nowUtcDateTime()
        {
            DateTime dt = System.DateTime.UtcNow;
            Console.WriteLine(dateTimeToSqlFormat(dt));
        }

        private void currentProcessStartTime()
        {
            // Converted to UTC so this mode matches the format of nowUtcDateTime.
            DateTime dt = System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();
            Console.WriteLine(dateTimeToSqlFormat(dt));
        }

        private String dateTimeToSqlFormat(DateTime dateTime)
        {
            // The quoted separators stay literal whatever the culture, and HH gives 24-hour time.
            return dateTime.ToString("yyyy'-'MM'-'dd HH':'mm':'ss");
        }

        private String pbkdf2(String pwd)
        {
            System.Security.Cryptography.Rfc2898DeriveBytes rfc = new System.Security.Cryptography.Rfc2898DeriveBytes(pwd,
          new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, 10);
            // BitConverter turns the 16 bytes into "AB-CD-..." form, and removing the dashes
            // leaves 32 hex characters.
            return System.BitConverter.ToString(rfc.GetBytes(16)).Replace("-", "");
        }
    }
}
