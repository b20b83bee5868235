// Stand-in for the maker's licence base (ClassAppBase, ClassDbAppBase). A licence stand-in always
// refuses: GetLicenseKey gives a value made new on every call, which no key typed in, stored in
// the ini or in the registry can equal. The demo period works as Form1 codes it.
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Sense
{
    public class ClassAppBase
    {
        public static string AppName { get; set; }

        /// <summary>The version of the program that runs, e.g. "1.4.20.0".</summary>
        public static string GetSwVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version.ToString();
        }
    }

    public class ClassDbAppBase : ClassAppBase
    {
        public static string SerialNumber { get; set; }

        /// <summary>A serial number for the current AppName on this machine.</summary>
        public static string GetSerialNumber()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(AppName + "|" + Environment.MachineName));
                return BitConverter.ToString(hash, 0, 6).Replace("-", "");
            }
        }

        public static string GetLicenseKey()
        {
            return "refused:" + Guid.NewGuid();
        }
    }
}
