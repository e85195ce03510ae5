/*
 * Each version class implements Initialise to register its upgrade commands on the given DbLayer.
 */
namespace Expand.Data.Db
{
    public abstract class VersionUpgradeBase
    {
        public abstract void Initialise(DbLayer Db);
    }
}
