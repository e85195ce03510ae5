/*
 * Wraps one fixed SQL text as an upgrade step. When the step runs, the text goes unchanged to the
 * upgrader's non-query executor, together with the optional exception handler.
 */
using System;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public class DbBasicUpgradeCommand : DbUpgradeBaseCommand
    {

        private string SqlCommand;

        public DbBasicUpgradeCommand(string SqlCommand, Func<Exception, bool> HandleException = null) : base()
        {
            this.SqlCommand = SqlCommand;
            this.HandleException = HandleException;
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Upgrader is bound by the base class just before this method runs.
            Upgrader.ExecuteDbCommandNonQuery(Session, SqlCommand, HandleException);
        }

        public static DbBasicUpgradeCommand Create(string SqlCommand, Func<Exception, bool> HandleException = null)
        {
            return new DbBasicUpgradeCommand(SqlCommand, HandleException);
        }
    }

}
