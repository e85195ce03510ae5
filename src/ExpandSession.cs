using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data
{
    /// <summary>
    /// Unit of work that knows the signed-in user (-1 = no user).
    /// </summary>
    public class ExpandSession : UnitOfWork
    {
        public ExpandSession(IDataLayer layer) : this(-1, layer)
        {
        }

        public ExpandSession(int userId, IDataLayer layer) : base(layer)
        {
            UserId = userId;
        }

        public int UserId { get; }

        public XPView GetView<T>(CriteriaOperator criteria)
        {
            return new XPView(this, typeof(T)) { Criteria = criteria };
        }
    }
}
