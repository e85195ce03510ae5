using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db.ObjectUpgrader
{
    /// <summary>
    /// Applied to each object of type T during an upgrade. It returns true when the object was
    /// changed and needs saving.
    /// </summary>
    public interface IObjectUpgrader<T> where T : BaseObject
    {

        /// <summary>
        /// Method to execute for upgrading/fixing an object
        /// </summary>
        /// <returns>True if save required</returns>
        bool Upgrade(T obj);

    }
}
