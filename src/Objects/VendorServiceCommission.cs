/*
 * Persists in tblVendorServiceCommission one commission row of a VendorService, holding base
 * amounts, multipliers, stored totals and an expected date. The totals are not derived on read.
 * UpdateCommissions must be called after a base or multiplier changes, and it can commit the
 * session in the same step.
 */
using System;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblVendorServiceCommission")]
    public class VendorServiceCommission : BaseObject
    {
        public VendorServiceCommission(Session session) : base(session)
        {
        }

        VendorService fVendorService;
        [Association("VendorService-Commissions")]
        public VendorService VendorService { get { return fVendorService; } set { SetPropertyValue(nameof(VendorService), ref fVendorService, value); } }
        decimal fVendorCommissionMultiplier;
        public decimal VendorCommissionMultiplier { get { return fVendorCommissionMultiplier; } set { SetPropertyValue(nameof(VendorCommissionMultiplier), ref fVendorCommissionMultiplier, value); } }
        decimal fBaseVendorCommission;
        public decimal BaseVendorCommission { get { return fBaseVendorCommission; } set { SetPropertyValue(nameof(BaseVendorCommission), ref fBaseVendorCommission, value); } }
        decimal fBaseSaleCommission;
        public decimal BaseSaleCommission { get { return fBaseSaleCommission; } set { SetPropertyValue(nameof(BaseSaleCommission), ref fBaseSaleCommission, value); } }
        decimal fTotalVendorCommission;
        public decimal TotalVendorCommission { get { return fTotalVendorCommission; } set { SetPropertyValue(nameof(TotalVendorCommission), ref fTotalVendorCommission, value); } }
        decimal fTotalSaleCommission;
        public decimal TotalSaleCommission { get { return fTotalSaleCommission; } set { SetPropertyValue(nameof(TotalSaleCommission), ref fTotalSaleCommission, value); } }
        DateTime fDateExpected;
        public DateTime DateExpected { get { return fDateExpected; } set { SetPropertyValue(nameof(DateExpected), ref fDateExpected, value); } }

        public void UpdateCommissions(bool commit)
        {
            // Example: a base of 50 and a multiplier of 1.5 give 75. A new row's
            // VendorCommissionMultiplier is 0 until it is set, so the total is 0 until then.
            TotalVendorCommission = BaseVendorCommission * VendorCommissionMultiplier;
            // The sale multiplier comes from the parent service, and with no parent it is taken as
            // 1. A base of 20 gives 20 with no parent and 40 with a parent multiplier of 2.
            TotalSaleCommission = BaseSaleCommission * (VendorService?.SaleCommissionMultiplier ?? 1);
            if (commit)
            {
                Session.CommitChanges();
            }
        }
    }
}
