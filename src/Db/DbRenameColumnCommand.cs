/*
 * Renames a column through SQL Server's sp_rename procedure. The call text is built when the step
 * executes and is sent to the upgrader's non-query executor.
 */
using System;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public class DbRenameColumnCommand : DbUpgradeBaseCommand
    {

        private string _TableName;
        private string _OldColumnName;
        private string _NewColumnName;
        private string _sqlCommand;

        public DbRenameColumnCommand(string TableName, string OldColumnName, string NewColumnName,
            Func<Exception, bool> HandleException = null) : base()
        {
            this.HandleException = HandleException;
            this._TableName = TableName;
            this._OldColumnName = OldColumnName;
            this._NewColumnName = NewColumnName;
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Table and old column are joined as 'Table.Old' because sp_rename takes a qualified
            // object name, and every value has its single quotes doubled. For example, (tblA, Old,
            // New) gives exec sp_rename 'tblA.Old', 'New', 'COLUMN';
            _sqlCommand = "exec sp_rename '" + _TableName?.Replace("'", "''") + "." + _OldColumnName?.Replace("'", "''") + "', '" + _NewColumnName?.Replace("'", "''") + "', 'COLUMN';";
            Upgrader.ExecuteDbCommandNonQuery(Session, _sqlCommand, HandleException);
        }

        public static DbRenameColumnCommand Create(string TableName, string OldColumnName, string NewColumnName,
            Func<Exception, bool> HandleException = null)
        {
            return new DbRenameColumnCommand(TableName, OldColumnName, NewColumnName, HandleException);
        }
    }
}
