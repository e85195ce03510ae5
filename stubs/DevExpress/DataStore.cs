// Stand-in for the DevExpress XPO data stores and data layers (outside code not served here):
// SQLite in process (Microsoft.Data.Sqlite) takes SQL Server's place; SQL Server strings go to
// System.Data.SqlClient.
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;
using Microsoft.Data.Sqlite;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption
    {
        None,
        DatabaseAndSchema
    }

    public interface IDataStore
    {
    }

    public abstract class ConnectionProviderSql : IDataStore
    {
        protected ConnectionProviderSql(string connectionString, AutoCreateOption autoCreateOption)
        {
            ConnectionString = connectionString;
            AutoCreateOption = autoCreateOption;
        }

        public string ConnectionString { get; }

        internal AutoCreateOption AutoCreateOption { get; }

        internal abstract DbConnection Open();
    }

    public class MSSqlConnectionProvider : ConnectionProviderSql
    {
        internal MSSqlConnectionProvider(string connectionString, AutoCreateOption autoCreateOption) : base(connectionString, autoCreateOption)
        {
        }

        public static string GetConnectionString(string server, string database)
        {
            return $"XpoProvider=MSSqlServer;data source={server};integrated security=SSPI;initial catalog={database}";
        }

        public static string GetConnectionString(string server, string userId, string password, string database)
        {
            return $"XpoProvider=MSSqlServer;data source={server};user id={userId};password={password};initial catalog={database}";
        }

        internal override DbConnection Open()
        {
            var connection = new SqlConnection(ConnectionString);
            try
            {
                connection.Open();
            }
            catch (SqlException ex)
            {
                throw new UnableToOpenDatabaseException(ex);
            }
            return connection;
        }
    }

    class SQLiteConnectionProvider : ConnectionProviderSql
    {
        internal SQLiteConnectionProvider(string connectionString, AutoCreateOption autoCreateOption) : base(connectionString, autoCreateOption)
        {
        }

        internal override DbConnection Open()
        {
            var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            return connection;
        }
    }

    public class SelectedData
    {
        internal SelectedData(SelectStatementResult[] resultSet)
        {
            ResultSet = resultSet;
        }

        public SelectStatementResult[] ResultSet { get; }
    }

    public class SelectStatementResult
    {
        internal SelectStatementResult(SelectStatementResultRow[] rows)
        {
            Rows = rows;
        }

        public SelectStatementResultRow[] Rows { get; }
    }

    public class SelectStatementResultRow
    {
        internal SelectStatementResultRow(object[] values)
        {
            Values = values;
        }

        public object[] Values { get; }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class UnableToOpenDatabaseException : Exception
    {
        public UnableToOpenDatabaseException(Exception innerException) : base("Unable to open database", innerException)
        {
        }
    }

    public class SchemaCorrectionNeededException : Exception
    {
        public SchemaCorrectionNeededException(string message) : base(message)
        {
        }
    }

    public class UnableToCreateDBObjectException : Exception
    {
    }
}

namespace DevExpress.Xpo
{
    public interface IDataLayer
    {
        XPDictionary Dictionary { get; }

        IDataStore ConnectionProvider { get; }
    }

    public class SimpleDataLayer : IDataLayer
    {
        public SimpleDataLayer(IDataStore provider) : this(new ReflectionDictionary(), provider)
        {
        }

        internal SimpleDataLayer(XPDictionary dictionary, IDataStore provider)
        {
            Dictionary = dictionary;
            ConnectionProvider = provider;
        }

        public XPDictionary Dictionary { get; }

        public IDataStore ConnectionProvider { get; }
    }

    // Each session opens its own connections, so one layer serves several threads.
    public class ThreadSafeDataLayer : SimpleDataLayer, IDisposable
    {
        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider) : base(dictionary, provider)
        {
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
        }
    }

    public static class XpoDefault
    {
        const string ProviderKey = "XpoProvider=";

        /// <summary>
        /// poolSize and maxConnections are ignored and the string comes back unchanged, whereas XPO
        /// adds pool settings to it.
        /// </summary>
        public static string GetConnectionPoolString(string connectionString, int poolSize, int maxConnections)
        {
            return connectionString;
        }

        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            var parts = connectionString.Split(';').ToList();
            string provider = parts.FirstOrDefault(p => p.StartsWith(ProviderKey, StringComparison.OrdinalIgnoreCase));
            parts.Remove(provider);
            string rest = string.Join(";", parts);
            // Only the exact value SQLite picks the SQLite provider. Any other XpoProvider value,
            // or none at all, gives the SQL Server provider, whereas XPO chooses among its many
            // providers by this value. The XpoProvider part is cut from the string that the
            // connection receives.
            if (provider?.Substring(ProviderKey.Length) == "SQLite")
                return new SQLiteConnectionProvider(rest, autoCreateOption);
            return new MSSqlConnectionProvider(rest, autoCreateOption);
        }
    }
}
