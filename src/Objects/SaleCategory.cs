/*
 * Persistent sale category in tblSaleCategory with only base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSaleCategory")]
    public class SaleCategory : BaseObject
    {
        public SaleCategory(Session session) : base(session)
        {
        }
    }
}
