/*
 * Builds the XPO thread-safe data layer over a given data store and dictionary, and turns an XPO
 * connection string into a process start for sqlcmd that runs one script file against that
 * database.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text.RegularExpressions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace Expand.Data
{
    public static class DatalayerHelper
    {
        public static ThreadSafeDataLayer GetDataLayer(IDataStore dataStore, ExpandDictionary dictionary)
        {
            return new ThreadSafeDataLayer(dictionary, dataStore);
        }

        /// <summary>
        /// sqlcmd command line that runs the script file against the SQL Server database of the
        /// connection string.
        /// </summary>
        public static ProcessStartInfo GetSqlCmdLineForFile(string connectionString, string fileName)
        {
            // The XpoProvider key is stripped first because SqlConnectionStringBuilder rejects
            // keywords it does not know; "XpoProvider=MSSqlServer;Data Source=srv;Initial
            // Catalog=db" becomes "Data Source=srv;Initial Catalog=db".
            var csb = new SqlConnectionStringBuilder(Regex.Replace(connectionString, "XpoProvider=[^;]*;?", "", RegexOptions.IgnoreCase));
            // An empty user ID selects integrated login (-E); otherwise the quoted user and
            // password are passed with -U and -P.
            string login = string.IsNullOrEmpty(csb.UserID) ? "-E" : $"-U \"{csb.UserID}\" -P \"{csb.Password}\"";
            // Every value is quoted so server names, database names and paths with spaces survive;
            // UseShellExecute is false so sqlcmd is started directly rather than through the
            // shell.
            return new ProcessStartInfo("sqlcmd", $"-S \"{csb.DataSource}\" -d \"{csb.InitialCatalog}\" {login} -i \"{fileName}\"")
            {
                UseShellExecute = false
            };
        }
    }
}
