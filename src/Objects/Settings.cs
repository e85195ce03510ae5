/*
 * Persistent settings row in tblSettings holding the database version and beta version as plain
 * integers; nothing here compares or raises them.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSettings")]
    public class Settings : BaseObject
    {
        public Settings(Session session) : base(session)
        {
        }

        int fDBVersion;
        public int DBVersion { get { return fDBVersion; } set { SetPropertyValue(nameof(DBVersion), ref fDBVersion, value); } }
        int fDBBetaVersion;
        public int DBBetaVersion { get { return fDBBetaVersion; } set { SetPropertyValue(nameof(DBBetaVersion), ref fDBBetaVersion, value); } }
    }
}
