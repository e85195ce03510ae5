/*
 * Persistent dealer group in tblDealerGroup with only base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblDealerGroup")]
    public class DealerGroup : BaseObject
    {
        public DealerGroup(Session session) : base(session)
        {
        }
    }
}
