/*
 * Persists in tblVendorServiceProduct a product that a VendorService can refer to: its codes,
 * category and type, term, effective period, five free data strings, revenue and commission
 * totals, a supplier and a descriptor. The descriptor does not follow changes to ProductCode on
 * its own. UpdateDescriptor looks it up by ProductCode and stores the match, optionally
 * committing. Fields offers typed operands for Title, IsMro and TotalBaseVendorCommission, for use
 * in criteria.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblVendorServiceProduct")]
    public class VendorServiceProduct : BaseObject
    {
        public VendorServiceProduct(Session session) : base(session)
        {
        }

        string fTitle;
        public string Title { get { return fTitle; } set { SetPropertyValue(nameof(Title), ref fTitle, value); } }
        string fCategory;
        public string Category { get { return fCategory; } set { SetPropertyValue(nameof(Category), ref fCategory, value); } }
        string fProductType;
        public string ProductType { get { return fProductType; } set { SetPropertyValue(nameof(ProductType), ref fProductType, value); } }
        bool fIsObsolete;
        public bool IsObsolete { get { return fIsObsolete; } set { SetPropertyValue(nameof(IsObsolete), ref fIsObsolete, value); } }
        string fLookupCode;
        public string LookupCode { get { return fLookupCode; } set { SetPropertyValue(nameof(LookupCode), ref fLookupCode, value); } }
        string fCommissionCode;
        public string CommissionCode { get { return fCommissionCode; } set { SetPropertyValue(nameof(CommissionCode), ref fCommissionCode, value); } }
        string fProductCode;
        public string ProductCode { get { return fProductCode; } set { SetPropertyValue(nameof(ProductCode), ref fProductCode, value); } }
        string fCommissionRateGroup;
        public string CommissionRateGroup { get { return fCommissionRateGroup; } set { SetPropertyValue(nameof(CommissionRateGroup), ref fCommissionRateGroup, value); } }
        int fTerm;
        public int Term { get { return fTerm; } set { SetPropertyValue(nameof(Term), ref fTerm, value); } }
        /// <summary>
        /// A new product's ServiceType is Mobile, the enum's zero value, until it is set.
        /// </summary>
        VendorServiceTypeEnum fServiceType;
        public VendorServiceTypeEnum ServiceType { get { return fServiceType; } set { SetPropertyValue(nameof(ServiceType), ref fServiceType, value); } }
        /// <summary>
        /// EffectiveTill is nullable while EffectiveFrom is not, so only the end of the period can
        /// be left empty. A new product has EffectiveFrom at DateTime.MinValue.
        /// </summary>
        DateTime fEffectiveFrom;
        public DateTime EffectiveFrom { get { return fEffectiveFrom; } set { SetPropertyValue(nameof(EffectiveFrom), ref fEffectiveFrom, value); } }
        DateTime? fEffectiveTill;
        public DateTime? EffectiveTill { get { return fEffectiveTill; } set { SetPropertyValue(nameof(EffectiveTill), ref fEffectiveTill, value); } }
        string fGroup;
        public string Group { get { return fGroup; } set { SetPropertyValue(nameof(Group), ref fGroup, value); } }
        /// <summary>
        /// Data1 to Data5 are free strings; the linked Descriptor carries Data1Title to Data5Title
        /// with the same numbering.
        /// </summary>
        string fData1;
        public string Data1 { get { return fData1; } set { SetPropertyValue(nameof(Data1), ref fData1, value); } }
        string fData2;
        public string Data2 { get { return fData2; } set { SetPropertyValue(nameof(Data2), ref fData2, value); } }
        string fData3;
        public string Data3 { get { return fData3; } set { SetPropertyValue(nameof(Data3), ref fData3, value); } }
        string fData4;
        public string Data4 { get { return fData4; } set { SetPropertyValue(nameof(Data4), ref fData4, value); } }
        string fData5;
        public string Data5 { get { return fData5; } set { SetPropertyValue(nameof(Data5), ref fData5, value); } }
        /// <summary>
        /// MonthlyRetailRevenue is an int, so it holds whole numbers only.
        /// </summary>
        int fMonthlyRetailRevenue;
        public int MonthlyRetailRevenue { get { return fMonthlyRetailRevenue; } set { SetPropertyValue(nameof(MonthlyRetailRevenue), ref fMonthlyRetailRevenue, value); } }
        VendorServiceProductDescriptor fDescriptor;
        public VendorServiceProductDescriptor Descriptor { get { return fDescriptor; } set { SetPropertyValue(nameof(Descriptor), ref fDescriptor, value); } }
        /// <summary>
        /// These totals are stored values, and this class never computes them.
        /// </summary>
        decimal fTotalBaseVendorCommission;
        public decimal TotalBaseVendorCommission { get { return fTotalBaseVendorCommission; } set { SetPropertyValue(nameof(TotalBaseVendorCommission), ref fTotalBaseVendorCommission, value); } }
        decimal fTotalBaseSaleCommission;
        public decimal TotalBaseSaleCommission { get { return fTotalBaseSaleCommission; } set { SetPropertyValue(nameof(TotalBaseSaleCommission), ref fTotalBaseSaleCommission, value); } }
        Supplier fSupplier;
        /// <summary>
        /// XPO pairs this reference with the Supplier's collection through the shared name
        /// Supplier-Products, so setting Supplier adds this product to that collection.
        /// </summary>
        [Association("Supplier-Products")]
        public Supplier Supplier { get { return fSupplier; } set { SetPropertyValue(nameof(Supplier), ref fSupplier, value); } }
        bool fIsAro;
        public bool IsAro { get { return fIsAro; } set { SetPropertyValue(nameof(IsAro), ref fIsAro, value); } }
        bool fIsMro;
        public bool IsMro { get { return fIsMro; } set { SetPropertyValue(nameof(IsMro), ref fIsMro, value); } }

        public void UpdateDescriptor(bool commit)
        {
            // The criteria compares the descriptor's own ProductCode column (nameof gives
            // "ProductCode") with this product's code. When no descriptor matches, Descriptor
            // becomes null, replacing any earlier link.
            Descriptor = Session.FindObject<VendorServiceProductDescriptor>(new BinaryOperator(nameof(ProductCode), ProductCode));
            // With commit false the change stays pending, so a caller can update many products and
            // commit once.
            if (commit)
            {
                Session.CommitChanges();
            }
        }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty Title => new OperandProperty(GetNestedName("Title"));
            public OperandProperty IsMro => new OperandProperty(GetNestedName("IsMro"));
            public OperandProperty TotalBaseVendorCommission => new OperandProperty(GetNestedName("TotalBaseVendorCommission"));
        }
    }
}
