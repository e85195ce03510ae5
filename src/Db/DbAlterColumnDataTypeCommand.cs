/*
 * Holds a table name, column name, new type and optional exception handler, and when run builds
 * one ALTER COLUMN statement for the upgrader to execute.
 */
using DevExpress.Xpo;
using System;

namespace Expand.Data.Db
{
    public class DbAlterColumnDataTypeCommand : DbUpgradeBaseCommand
    {
        string fTableName;
        string fColumnName;
        string fNewDataType;
        Func<Exception, bool> fHandleException;

        public DbAlterColumnDataTypeCommand(string TableName, string ColumnName, string NewDataType, Func<Exception, bool> HandleException = null)
        {
            fTableName = TableName;
            fColumnName = ColumnName;
            fNewDataType = NewDataType;
            fHandleException = HandleException;
        }

        protected override void OnUpgraderSet()
        {
            base.OnUpgraderSet();
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // The column name is bracket-quoted with "]" doubled, so a]b becomes [a]]b]. Table
            // name and data type go in unchanged.
            string SqlCommand = "ALTER TABLE " + fTableName + " ALTER COLUMN [" + (fColumnName ?? "").Replace("]", "]]") + "] " + fNewDataType;
            Upgrader.ExecuteDbCommandNonQuery(Session, SqlCommand, fHandleException);
        }
    }
}
