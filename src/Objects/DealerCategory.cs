/*
 * Persistent dealer category in tblDealerCategory with only the base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblDealerCategory")]
    public class DealerCategory : BaseObject
    {
        public DealerCategory(Session session) : base(session)
        {
        }
    }
}
