using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Expand.Core.Licensing
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Key of this machine: hex SHA-256 of the machine name and, where present, /etc/machine-id.
        /// </summary>
        public static string GetHardwareKey()
        {
            string id = Environment.MachineName;
            if (File.Exists("/etc/machine-id"))
                id += File.ReadAllText("/etc/machine-id").Trim();
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
        }
    }
}
