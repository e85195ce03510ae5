/*
 * Rewrites XPObjectType rows so that type records stored under an old class name point to T's full
 * name instead. The SQL runs through the upgrader with an optional exception handler.
 */
using DevExpress.Xpo;
using Microsoft.VisualBasic;
using System;

namespace Expand.Data.Db
{
    public class DbUpdateXPObjectTypeCommand<T> : DbUpgradeBaseCommand
    {
        string fOldClassName;
        Func<Exception, bool> fHandleException;

        public DbUpdateXPObjectTypeCommand(string OldClassName, bool OldClassNameIsFullyQualified = false, Func<Exception, bool> HandleException = null)
        {
            if (OldClassNameIsFullyQualified)
            {
                fOldClassName = OldClassName;
            }
            else
            {
                // A short name gets the objects namespace prefix, e.g. "Customer" becomes
                // "Expand.Data.Objects.Customer".
                fOldClassName = "Expand.Data.Objects." + OldClassName;
            }
            
            fHandleException = HandleException;
        }

        protected override void OnUpgraderSet()
        {
            base.OnUpgraderSet();
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Both names have single quotes doubled, so O'Brien is written as O''Brien inside the
            // SQL literals.
            string SqlCommand = "UPDATE XPObjectType SET TypeName='" + (typeof(T).FullName ?? "").Replace("'", "''") + "' WHERE TypeName='" + (fOldClassName ?? "").Replace("'", "''") + "'";
            Upgrader.ExecuteDbCommandNonQuery(Session, SqlCommand, fHandleException);
        }
    }
}
