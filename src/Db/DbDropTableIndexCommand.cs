/*
 * Drops a named index from a table using SQL Server's DROP INDEX ... ON syntax. It runs the
 * statement through the upgrader with the exception handler this class stores itself.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace Expand.Data.Db
{

    public class DbDropTableIndexCommand : DbUpgradeBaseCommand
    {

        private string fTableName;
        private string fIndexName;
        private Func<Exception, bool> fHandleException;

        public DbDropTableIndexCommand(string TableName, string IndexName, Func<Exception, bool> HandleException = null)
        {
            this.fTableName = TableName;
            this.fIndexName = IndexName;
            this.fHandleException = HandleException;
        }

        protected override void OnUpgraderSet() => base.OnUpgraderSet();

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Each name is bracket-quoted with any ] doubled, so IX]A becomes [IX]]A]. A null name
            // yields empty brackets.
            string comm = "DROP INDEX [" + fIndexName?.Replace("]", "]]") + "] ON [" + fTableName?.Replace("]", "]]") + "]";
            Upgrader.ExecuteDbCommandNonQuery(Session, comm, fHandleException);
        }
    }
}
