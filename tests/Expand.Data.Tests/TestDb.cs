using System;
using System.IO;
using Expand.Data;
using Expand.Data.Db;
using Xunit;

namespace Expand.Data.Tests
{
    // A DbLayer on a new SQLite file. The files are left in place: a started DbLayer's scheduled
    // tasks may still run against them after the test.
    public sealed class TestDb : IDisposable
    {
        static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "expand-tests")).FullName;

        public TestDb(bool initialize = true)
        {
            ConnectionString = $"XpoProvider=SQLite;Data Source={Path.Combine(Folder, Guid.NewGuid() + ".db")}";
            Db = new DbLayer(ConnectionString);
            if (initialize)
                Assert.Equal(eXpandDbInitializeResultEnum.OK, Db.Initialize());
        }

        public string ConnectionString { get; }

        public DbLayer Db { get; }

        public void Dispose()
        {
            Db.Dispose();
        }
    }
}
