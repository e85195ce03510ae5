/*
 * Persistent band in tblDealerBandTemplate: a named sales threshold and the sale and vendor
 * commission multipliers that Dealer.UpdateMultipliers copies onto a dealer whose recent sold
 * count reaches it.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblDealerBandTemplate")]
    public class DealerBandTemplate : BaseObject
    {
        public DealerBandTemplate(Session session) : base(session)
        {
        }

        string fName;
        public string Name { get { return fName; } set { SetPropertyValue(nameof(Name), ref fName, value); } }
        int fMinimumSales;
        /// <summary>
        /// Compared with a count of sold sales, so a band at 0 applies to every dealer, and the
        /// highest band reached wins.
        /// </summary>
        public int MinimumSales { get { return fMinimumSales; } set { SetPropertyValue(nameof(MinimumSales), ref fMinimumSales, value); } }
        decimal fSaleCommissionMultiplier;
        public decimal SaleCommissionMultiplier { get { return fSaleCommissionMultiplier; } set { SetPropertyValue(nameof(SaleCommissionMultiplier), ref fSaleCommissionMultiplier, value); } }
        decimal fVendorCommissionMultiplier;
        public decimal VendorCommissionMultiplier { get { return fVendorCommissionMultiplier; } set { SetPropertyValue(nameof(VendorCommissionMultiplier), ref fVendorCommissionMultiplier, value); } }
    }
}
