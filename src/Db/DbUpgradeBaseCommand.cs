/*
 * Base class for queued schema and data upgrade steps. Each step carries a build and a priority
 * that set its sort weight, and it can have child steps attached that copy those values. A step
 * runs through the public ExecuteCommand, which binds it to the DbLayer and then calls the
 * subclass's protected ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public abstract class DbUpgradeBaseCommand : IUpgrader, IComparable, IComparable<DbUpgradeBaseCommand>
    {

        protected Func<Exception, bool> HandleException;
        // ReSharper disable once UseArgumentInitializer
        readonly List<DbUpgradeBaseCommand> fCommands = new List<DbUpgradeBaseCommand>();
        private DbLayer fUpgrader;
        private int fBuild;
        private int fPriority;

        protected DbUpgradeBaseCommand() : base()
        {
        }

        #region IUpgrader Implementation

        public DbLayer Upgrader
        {
            get { return fUpgrader; }
        }

        public void SetBuild(int Build, int Priority)
        {
            fBuild = Build;
            fPriority = Priority;
        }

        public int Build
        {
            get { return fBuild; }
        }

        public int Priority
        {
            get { return fPriority; }
        }

        public void SetParent(IUpgrader Parent)
        {
            // Only the parent's DbLayer is kept, not the parent itself. OnUpgraderSet then lets
            // subclasses react once Upgrader is usable.
            fUpgrader = Parent.Upgrader;
            OnUpgraderSet();
        }

        protected virtual void OnUpgraderSet()
        {
        }

        public List<DbUpgradeBaseCommand> Commands
        {
            get { return fCommands; }
        }

        /// <summary>
        /// Duplicates are skipped, and each new child copies this command's build and priority at
        /// attach time. A later SetBuild on this command does not reach children already attached.
        /// </summary>
        public DbUpgradeBaseCommand Attach(params DbUpgradeBaseCommand[] Commands)
        {
            foreach (var Command in Commands)
                if (!this.Commands.Contains(Command))
                {
                    this.Commands.Add(Command);
                    Command.SetBuild(Build, Priority);
                }

            return this;
        }

        public void ExecuteCommand(UnitOfWork Session, DbLayer Upgrader)
        {
            SetParent(Upgrader);
            ExecuteCommand(Session);
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Priority sorts first, then build. Priority 1 with build 160314 gives 1,160,314, which
        /// sorts before priority 2 with build 160301 at 2,160,301, as long as builds stay below
        /// 1,000,000.
        /// </summary>
        public int Weight => Priority * 1000000 + Build;

        public int CompareTo(object obj)
        {
            if (obj is DbUpgradeBaseCommand command)
            {
                return Weight.CompareTo(command.Weight);
            }

            // Anything that is not a command, null included, compares as equal.
            return 0;
        }

        int IComparable<DbUpgradeBaseCommand>.CompareTo(DbUpgradeBaseCommand other)
        {

            return Weight.CompareTo(other.Weight);
        }

        public int CompareToGeneric(DbUpgradeBaseCommand other)
        {
            return Weight.CompareTo(other.Weight);
        }

        #endregion

        protected abstract void ExecuteCommand(UnitOfWork Session);
    }

}
