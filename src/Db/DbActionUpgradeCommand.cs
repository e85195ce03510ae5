/*
 * Wraps a delegate as an upgrade step, so data changes that need XPO objects rather than raw SQL
 * can be queued alongside the SQL steps.
 */
using System;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public class DbActionUpgradeCommand : DbUpgradeBaseCommand
    {

        private Action<UnitOfWork> Command;

        public DbActionUpgradeCommand(Action<UnitOfWork> Command, Func<Exception, bool> HandleException = null) : base()
        {
            this.Command = Command;
            this.HandleException = HandleException;
        }

        protected override void
        ExecuteCommand(UnitOfWork Session)
        {
            // A null delegate makes the step do nothing.
            if (Command != null)
                Command(Session);
        }
    }
}
