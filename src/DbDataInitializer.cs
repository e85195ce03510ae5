using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data
{
    public static class DbDataInitializer
    {
        /// <summary>
        /// Writes the settings row of a new database, stamped with the application version (the
        /// version of this assembly, as DbLayer reads it).
        /// </summary>
        public static void InitializeDB(UnitOfWork session, object arg)
        {
            if (session.FindObject<Settings>(null) != null)
                return;
            int version = (int)CommonModule.GetVersionNumber<Settings>();
            var settings = new Settings(session);
            settings.DBVersion = version;
            settings.DBBetaVersion = version;
            session.CommitChanges();
        }
    }
}
