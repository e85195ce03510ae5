/*
 * Renames a table with SQL Server's sp_rename, passing the old and new names as string literals
 * and running the call through the upgrader.
 */
using System;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public class DbRenameTableCommand : DbUpgradeBaseCommand
    {

        private string _OldTableName;
        private string _NewTableName;

        public DbRenameTableCommand(string OldTableName, string NewTableName,
            Func<Exception, bool> HandleException = null) : base()
        {
            this.HandleException = HandleException;
            this._OldTableName = OldTableName;
            this._NewTableName = NewTableName;
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Single quotes inside a name are doubled so the name stays inside its literal. For
            // (tblOld, tblNew) the text is exec sp_rename 'tblOld', 'tblNew';. A null name becomes
            // an empty literal.
            string sqlcmd = "exec sp_rename '" + _OldTableName?.Replace("'", "''") + "', '" + _NewTableName?.Replace("'", "''") + "';";
            Upgrader.ExecuteDbCommandNonQuery(Session, sqlcmd, HandleException);
        }

        public static DbRenameTableCommand Create(string OldTableName, string NewTableName,
            Func<Exception, bool> HandleException = null)
        {
            return new DbRenameTableCommand(OldTableName, NewTableName, HandleException);
        }
    }
}
