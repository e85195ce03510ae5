/*
 * Persistent supplier in tblSupplier with its products as a one-to-many association, paired by the
 * Supplier-Products name with the matching reference on VendorServiceProduct.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSupplier")]
    public class Supplier : BaseObject
    {
        public Supplier(Session session) : base(session)
        {
        }

        [Association("Supplier-Products")]
        public XPCollection<VendorServiceProduct> Products => GetCollection<VendorServiceProduct>(nameof(Products));
    }
}
