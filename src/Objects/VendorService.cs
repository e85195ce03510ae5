/*
 * Persists in tblVendorService one service record attached to a Sale: the chosen product,
 * quantity, proposed device details, submission date and a sale commission multiplier. It is on
 * the many side of the Sale-VendorServices association and the one side of
 * VendorService-Commissions. The VendorServiceCommission rows on that side read
 * SaleCommissionMultiplier when they recompute their sale totals.
 */
using System;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblVendorService")]
    public class VendorService : BaseObject
    {
        public VendorService(Session session) : base(session)
        {
        }

        protected override void AfterConstruction()
        {
            // AfterConstruction runs only for newly created objects, so the multiplier starts at 1
            // for new services, while loaded ones keep their stored value.
            base.AfterConstruction();
            SaleCommissionMultiplier = 1;
        }

        VendorServiceProduct fProduct;
        public VendorServiceProduct Product { get { return fProduct; } set { SetPropertyValue(nameof(Product), ref fProduct, value); } }
        Sale fSale;
        [Association("Sale-VendorServices")]
        public Sale Sale { get { return fSale; } set { SetPropertyValue(nameof(Sale), ref fSale, value); } }
        decimal fSaleCommissionMultiplier;
        public decimal SaleCommissionMultiplier { get { return fSaleCommissionMultiplier; } set { SetPropertyValue(nameof(SaleCommissionMultiplier), ref fSaleCommissionMultiplier, value); } }
        bool fIsManualCommission;
        public bool IsManualCommission { get { return fIsManualCommission; } set { SetPropertyValue(nameof(IsManualCommission), ref fIsManualCommission, value); } }
        int fQuantity;
        public int Quantity { get { return fQuantity; } set { SetPropertyValue(nameof(Quantity), ref fQuantity, value); } }
        string fProposedSerialNumber;
        public string ProposedSerialNumber { get { return fProposedSerialNumber; } set { SetPropertyValue(nameof(ProposedSerialNumber), ref fProposedSerialNumber, value); } }
        string fProposedDevice;
        public string ProposedDevice { get { return fProposedDevice; } set { SetPropertyValue(nameof(ProposedDevice), ref fProposedDevice, value); } }
        DateTime fSubmissionDate;
        public DateTime SubmissionDate { get { return fSubmissionDate; } set { SetPropertyValue(nameof(SubmissionDate), ref fSubmissionDate, value); } }
        /// <summary>
        /// XPO fills this collection with the commissions whose VendorService points here, so
        /// setting that reference on a commission is what adds it.
        /// </summary>
        [Association("VendorService-Commissions")]
        public XPCollection<VendorServiceCommission> Commissions => GetCollection<VendorServiceCommission>(nameof(Commissions));
    }
}
