/*
 * Persistent sale in tblSale holding the dealer, sale date, status and primary dealer assignment,
 * with its vendor services as a one-to-many association. Dealer.UpdateMultipliers counts a sale
 * for its dealer only when the status is sold and the date falls inside its 30-day window.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSale")]
    public class Sale : BaseObject
    {
        public Sale(Session session) : base(session)
        {
        }

        Dealer fDealer;
        public Dealer Dealer { get { return fDealer; } set { SetPropertyValue(nameof(Dealer), ref fDealer, value); } }
        DateTime fSaleDate;
        public DateTime SaleDate { get { return fSaleDate; } set { SetPropertyValue(nameof(SaleDate), ref fSaleDate, value); } }
        SaleStatus fStatus;
        public SaleStatus Status { get { return fStatus; } set { SetPropertyValue(nameof(Status), ref fStatus, value); } }
        SaleDealerAssignment fPrimaryDealerAssignment;
        public SaleDealerAssignment PrimaryDealerAssignment { get { return fPrimaryDealerAssignment; } set { SetPropertyValue(nameof(PrimaryDealerAssignment), ref fPrimaryDealerAssignment, value); } }
        /// <summary>
        /// The name Sale-VendorServices must match the Association attribute on VendorService's
        /// Sale reference; XPO pairs the two ends by that name.
        /// </summary>
        [Association("Sale-VendorServices")]
        public XPCollection<VendorService> VendorServices => GetCollection<VendorService>(nameof(VendorServices));

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            /// <summary>
            /// A path to the reference itself, so a criteria can test it against an assignment
            /// object or against null.
            /// </summary>
            public OperandProperty PrimaryDealerAssignment => new OperandProperty(GetNestedName("PrimaryDealerAssignment"));
        }
    }
}
