/*
 * Persistent call plan in tblCallPlan linking a CallPlanProduct, a Sale and a VendorService, with
 * total revenue, rep gross profit and the multiplier between them. IsMigrated is a plain stored
 * flag that nothing in the class sets.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblCallPlan")]
    public class CallPlan : BaseObject
    {
        public CallPlan(Session session) : base(session)
        {
        }

        bool fIsMigrated;
        public bool IsMigrated { get { return fIsMigrated; } set { SetPropertyValue(nameof(IsMigrated), ref fIsMigrated, value); } }
        CallPlanProduct fProduct;
        public CallPlanProduct Product { get { return fProduct; } set { SetPropertyValue(nameof(Product), ref fProduct, value); } }
        Sale fSale;
        public Sale Sale { get { return fSale; } set { SetPropertyValue(nameof(Sale), ref fSale, value); } }
        VendorService fVendorService;
        public VendorService VendorService { get { return fVendorService; } set { SetPropertyValue(nameof(VendorService), ref fVendorService, value); } }
        decimal fRepGrossProfitMultiplier;
        /// <summary>
        /// The multiplier, TotalRevenue and RepGrossProfit are each stored as given; the class
        /// derives none of them from the others, so whoever sets one keeps the rest consistent.
        /// </summary>
        public decimal RepGrossProfitMultiplier { get { return fRepGrossProfitMultiplier; } set { SetPropertyValue(nameof(RepGrossProfitMultiplier), ref fRepGrossProfitMultiplier, value); } }
        decimal fTotalRevenue;
        public decimal TotalRevenue { get { return fTotalRevenue; } set { SetPropertyValue(nameof(TotalRevenue), ref fTotalRevenue, value); } }
        decimal fRepGrossProfit;
        public decimal RepGrossProfit { get { return fRepGrossProfit; } set { SetPropertyValue(nameof(RepGrossProfit), ref fRepGrossProfit, value); } }
    }
}
