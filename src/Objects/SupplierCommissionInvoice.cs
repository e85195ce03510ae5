/*
 * Persistent supplier commission invoice in tblSupplierCommissionInvoice with a reference number,
 * period text and received date, and its payment lines as a one-to-many association. The reference
 * number feeds each payment's UniqueID. Changing it therefore leaves stored UniqueIDs stale until
 * each payment's UpdateDetails runs again.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSupplierCommissionInvoice")]
    public class SupplierCommissionInvoice : BaseObject
    {
        public SupplierCommissionInvoice(Session session) : base(session)
        {
        }

        string fReferenceNumber;
        public string ReferenceNumber { get { return fReferenceNumber; } set { SetPropertyValue(nameof(ReferenceNumber), ref fReferenceNumber, value); } }
        string fPeriod;
        public string Period { get { return fPeriod; } set { SetPropertyValue(nameof(Period), ref fPeriod, value); } }
        DateTime fReceivedDate;
        public DateTime ReceivedDate { get { return fReceivedDate; } set { SetPropertyValue(nameof(ReceivedDate), ref fReceivedDate, value); } }
        /// <summary>
        /// Paired with SupplierCommissionPayment.Invoice by the shared association name, so setting
        /// a payment's Invoice also adds it to this collection.
        /// </summary>
        [Association("SupplierCommissionInvoice-Payments")]
        public XPCollection<SupplierCommissionPayment> Payments => GetCollection<SupplierCommissionPayment>(nameof(Payments));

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
            /// Searching on this path with ReferenceNumber equal to a given value finds an invoice
            /// before its payments are matched.
            /// </summary>
            public OperandProperty ReferenceNumber => new OperandProperty(GetNestedName("ReferenceNumber"));
        }
    }
}
