/*
 * Holds a table name, column name and optional exception handler, and when run builds one DROP
 * COLUMN statement for the upgrader to execute.
 */
using DevExpress.Xpo;
using System;

namespace Expand.Data.Db
{
    public class DbDropColumnCommand : DbUpgradeBaseCommand
    {
        string fTableName;
        string fColumnName;
        Func<Exception, bool> fHandleException;

        public DbDropColumnCommand(string TableName, string ColumnName, Func<Exception, bool> HandleException = null)
        {
            fTableName = TableName;
            fColumnName = ColumnName;
            fHandleException = HandleException;
        }

        protected override void OnUpgraderSet()
        {
            base.OnUpgraderSet();
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // The column name is bracket-quoted with "]" doubled; a null name gives empty
            // brackets. The table name goes in unchanged.
            string SqlCommand = "ALTER TABLE " + fTableName + " DROP COLUMN [" + (fColumnName ?? "").Replace("]", "]]") + "]";
            Upgrader.ExecuteDbCommandNonQuery(Session, SqlCommand, fHandleException);
        }
    }
}
