/*
 * Drops one named constraint from one named table as an upgrade step. The statement goes through
 * the upgrader, which rethrows a failure unless the optional filter given to the constructor
 * returns true for it.
 */
using DevExpress.Xpo;
using System;

namespace Expand.Data.Db
{
    public class DbDropTableKeyCommand : DbUpgradeBaseCommand
    {
        private string fTableName;
        private string fKeyName;
        private Func<Exception, bool> fHandleException;

        public DbDropTableKeyCommand(string TableName, string KeyName, Func<Exception, bool> HandleException = null)
        {
            fTableName = TableName;
            fKeyName = KeyName;
            // With no filter, ExecuteDbCommandNonQuery rethrows every failure.
            fHandleException = HandleException;
        }

        protected override void OnUpgraderSet()
        {
            base.OnUpgraderSet();
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            string sql = "ALTER TABLE [" + fTableName + "] DROP CONSTRAINT [" + fKeyName + "]";
            Upgrader.ExecuteDbCommandNonQuery(Session, sql, fHandleException);
        }
    }
}
