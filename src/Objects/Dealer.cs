/*
 * Persistent dealer in tblDealer with a status, an inactive flag and two commission multipliers.
 * UpdateMultipliers recomputes the multipliers from the dealer's recent sold sales and the
 * DealerBandTemplate rows. It changes them only in memory, so the caller's commit stores them.
 * Fields exposes criteria paths and adds Inactive to the base ones.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblDealer")]
    public class Dealer : BaseObject
    {
        public Dealer(Session session) : base(session)
        {
        }

        bool fInactive;
        public bool Inactive { get { return fInactive; } set { SetPropertyValue(nameof(Inactive), ref fInactive, value); } }
        DealerStatus fStatus;
        public DealerStatus Status { get { return fStatus; } set { SetPropertyValue(nameof(Status), ref fStatus, value); } }
        decimal fSaleCommissionMultiplier;
        public decimal SaleCommissionMultiplier { get { return fSaleCommissionMultiplier; } set { SetPropertyValue(nameof(SaleCommissionMultiplier), ref fSaleCommissionMultiplier, value); } }
        decimal fVendorCommissionMultiplier;
        public decimal VendorCommissionMultiplier { get { return fVendorCommissionMultiplier; } set { SetPropertyValue(nameof(VendorCommissionMultiplier), ref fVendorCommissionMultiplier, value); } }

        // The band template with the highest MinimumSales that the dealer's sold sales of the
        // last 30 days reach sets both multipliers; none reached gives 1.
        public void UpdateMultipliers()
        {
            // The local clock includes the time of day, so the window moves with every call
            // instead of starting at midnight.
            DateTime since = DateTime.Now.AddDays(-30);
            // An XPCollection without criteria loads every sale in the session and counts in
            // memory; a sale with no status is skipped, and a sale dated exactly at since counts.
            int sold = new XPCollection<Sale>(Session).Count(s => s.Dealer == this && s.Status?.IsSold == true && s.SaleDate >= since);
            // With bands at 0, 5 and 20 and 7 sold, the bands at 0 and 5 qualify and 5 wins; equal
            // MinimumSales values leave the pick to the collection's order.
            DealerBandTemplate band = new XPCollection<DealerBandTemplate>(Session)
                .Where(b => b.MinimumSales <= sold).OrderByDescending(b => b.MinimumSales).FirstOrDefault();
            SaleCommissionMultiplier = band?.SaleCommissionMultiplier ?? 1;
            VendorCommissionMultiplier = band?.VendorCommissionMultiplier ?? 1;
        }

        /// <summary>
        /// Root holder with an empty path, so Dealer.Fields.Inactive yields "Inactive".
        /// </summary>
        public static FieldsClass Fields { get; } = new FieldsClass();

        /// <summary>
        /// The new modifier hides the base holder so this one adds Inactive while keeping ID and
        /// GUID.
        /// </summary>
        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty Inactive => new OperandProperty(GetNestedName("Inactive"));
        }
    }
}
