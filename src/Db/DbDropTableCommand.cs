/*
 * Builds and runs a DROP TABLE statement for the single table named at construction, as one
 * upgrade command. The optional exception handler is stored unchanged and handed to the upgrader
 * together with the SQL.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Expand.Data.Objects;
using Expand.Extensions;
using System;

namespace Expand.Data.Db
{
    public class DbDropTableCommand : DbUpgradeBaseCommand
    {

        public DbDropTableCommand(string TableName, Func<Exception, bool> HandleException = null)
        {
            fTableName = TableName;
            fHandleException = HandleException;
        }

        private string fTableName;
        private Func<Exception, bool> fHandleException;
      
        protected override void OnUpgraderSet()
        {
            base.OnUpgraderSet();

        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Each "]" is doubled so the whole name stays inside one bracketed identifier, e.g.
            // "a]b" becomes "DROP TABLE [a]]b]".
            var cSQL = "DROP TABLE [" + fTableName?.Replace("]", "]]") + "]";
            Upgrader.ExecuteDbCommandNonQuery(Session, cSQL, fHandleException);
        }
    }
}
