/*
 * Exposes a DbLayer through a read-only Upgrader property.
 */
namespace Expand.Data.Db
{
    public interface IUpgrader
    {
        DbLayer Upgrader { get; }
    }
}
