/*
 * Declares a task run asynchronously against a DbLayer, taking a Force flag that defaults to
 * false.
 */
using System.Threading.Tasks;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Data.Objects;
using Expand.Data;
using System.Linq.Expressions;
using DevExpress.Xpo.Metadata.Helpers;

namespace Expand.Data.Db
{
    interface IDbLayerScheduledTask
    {
        Task Run(DbLayer db, bool Force = false);
    }
}
