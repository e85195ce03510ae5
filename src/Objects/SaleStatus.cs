/*
 * Persistent sale status in tblSaleStatus; IsSold marks the statuses whose sales count toward
 * dealer bands.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSaleStatus")]
    public class SaleStatus : BaseObject
    {
        public SaleStatus(Session session) : base(session)
        {
        }

        bool fIsSold;
        public bool IsSold { get { return fIsSold; } set { SetPropertyValue(nameof(IsSold), ref fIsSold, value); } }
    }
}
