/*
 * Holds the shared SQL Server connection, command and optional logging for database utility
 * classes. Subclasses call Open and Close around each piece of work. Open rebuilds the connection
 * and command from the stored server and credentials when none exists yet or after heavy reuse.
 * Log messages go to an append-only text file when LogResults is set, and they are also raised
 * through NewLogEntry.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using DevExpress.Xpo.DB;

namespace Expand.Data.Db
{

    public abstract class DbUtilBase
    {

        public SqlConnection cn = null;
        public SqlCommand cmd = null;
        /// <summary>
        /// Counts Open calls on the current connection; Open resets it whenever it builds a new
        /// connection.
        /// </summary>
        public int ConnectionUseCounter = 0;

        public string server;
        public string database;
        public string username;
        public string password;
        private bool _logResults;
        private string _logFile;

        public delegate void NewLogEntryEventHandler(string Message, Exception Ex);

        public event NewLogEntryEventHandler NewLogEntry;

        protected void RaiseLogEvent(string Message, Exception ex = null)
        {
            // The file line has the exception message appended, while subscribers receive the
            // message and the exception separately.
            if (LogResults)
                LogEntry(Message + ((ex != null) ? ", Exception: " + ex.Message : ""), LogFile);

            NewLogEntry?.Invoke(Message, ex);
        }

        public DbUtilBase(string server, string database, string username, string password)
        {
            this.database = database;
            this.server = server;
            this.username = username;
            this.password = password;
        }

        public bool LogResults
        {
            get { return _logResults; }
            set { _logResults = value; }
        }

        public string LogFile
        {
            get
            {
                // An unset or empty path falls back to a fixed default file.
                if (string.IsNullOrEmpty(_logFile))
                    return "c:\\dbutil.log";
                else
                    return _logFile;
            }
            set { _logFile = value; }
        }

        protected static void LogDataTable(DataTable myschema, string LogFile)
        {
            // Write out columns
            using (StreamWriter Writer = new StreamWriter(new FileStream(LogFile, FileMode.Append)))
            {
                // Every header and data line starts with a comma, with one field per column
                // written via ToString.
                for (int i = 0; i < myschema.Columns.Count; i++)
                    Writer.Write("," + myschema.Columns[i].ColumnName);
                Writer.WriteLine("");

                // Write out rows
                for (int i = 0; i < myschema.Rows.Count; i++)
                {
                    for (int j = 0; j < myschema.Columns.Count; j++)
                        Writer.Write("," + myschema.Rows[i][j]?.ToString());
                    Writer.WriteLine("");
                }
            }
        }

        protected static void LogEntry(string Message, string LogFile)
        {

            using (StreamWriter Writer = new StreamWriter(new FileStream(LogFile, FileMode.Append)))
            {
                Writer.WriteLine(Message);
            }
        }

        protected internal void Open()
        {
            // Automatically close a connection we opened if it has been in use more than 20 times 
            if (ConnectionUseCounter > 20 | cn == null)
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    Close();
                if (cn != null)
                    cn.Dispose();

                // XPO builds the connection string, using the overload without credentials when no
                // username is set. The XpoProvider prefix is stripped because SqlConnection does
                // not accept that key.
                if (string.IsNullOrEmpty(username))
                    cn = new SqlConnection(MSSqlConnectionProvider.GetConnectionString(server, database)
                        .Replace("XpoProvider=MSSqlServer;", ""));
                else
                    cn = new SqlConnection(MSSqlConnectionProvider
                        .GetConnectionString(server, username, password, database)
                        .Replace("XpoProvider=MSSqlServer;", ""));

                cmd = new SqlCommand("", cn);
                ConnectionUseCounter = 0;
            }

            ConnectionUseCounter++;
            // Opening an already open SqlConnection throws, so each Open must be matched by a
            // Close before the next one.
            cn.Open();
        }

        protected internal void Close()
        {
            if (cn.State == ConnectionState.Open)
                cn.Close();
        }
    }

}
