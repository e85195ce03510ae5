/*
 * Persistent payment line in tblSupplierCommissionPayment, one row per numbered line of a
 * SupplierCommissionInvoice. Most members are stored exactly as given, with no parsing, trimming
 * or cross-checking: identifying codes and names, order and service references, dates, product and
 * plan descriptions, commission amounts with and without GST, and contract details. UpdateDetails
 * derives UniqueID from the invoice reference and the line number. It has to run after Invoice and
 * LineNumber are set, and before the row is saved or searched for by that ID. Fields exposes the
 * UniqueID path for such searches.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSupplierCommissionPayment")]
    public class SupplierCommissionPayment : BaseObject
    {
        public SupplierCommissionPayment(Session session) : base(session)
        {
        }

        SupplierCommissionInvoice fInvoice;
        /// <summary>
        /// The shared association name pairs this reference with
        /// SupplierCommissionInvoice.Payments; UpdateDetails reads the invoice's ReferenceNumber
        /// through it.
        /// </summary>
        [Association("SupplierCommissionInvoice-Payments")]
        public SupplierCommissionInvoice Invoice { get { return fInvoice; } set { SetPropertyValue(nameof(Invoice), ref fInvoice, value); } }
        string fUniqueID;
        public string UniqueID { get { return fUniqueID; } set { SetPropertyValue(nameof(UniqueID), ref fUniqueID, value); } }
        /// <summary>
        /// Position within the invoice; together with the invoice reference it makes the line's
        /// UniqueID, so two lines of one invoice need different numbers to be told apart.
        /// </summary>
        int fLineNumber;
        public int LineNumber { get { return fLineNumber; } set { SetPropertyValue(nameof(LineNumber), ref fLineNumber, value); } }
        /// <summary>
        /// The distributor, pay point and premise values are plain strings that link to no other
        /// table, each code kept beside its name where one exists.
        /// </summary>
        string fSuperDistributorCode;
        public string SuperDistributorCode { get { return fSuperDistributorCode; } set { SetPropertyValue(nameof(SuperDistributorCode), ref fSuperDistributorCode, value); } }
        string fDistributorCode;
        public string DistributorCode { get { return fDistributorCode; } set { SetPropertyValue(nameof(DistributorCode), ref fDistributorCode, value); } }
        string fPayPointCode;
        public string PayPointCode { get { return fPayPointCode; } set { SetPropertyValue(nameof(PayPointCode), ref fPayPointCode, value); } }
        string fPayPointName;
        public string PayPointName { get { return fPayPointName; } set { SetPropertyValue(nameof(PayPointName), ref fPayPointName, value); } }
        string fPremiseCode;
        public string PremiseCode { get { return fPremiseCode; } set { SetPropertyValue(nameof(PremiseCode), ref fPremiseCode, value); } }
        string fPremiseName;
        public string PremiseName { get { return fPremiseName; } set { SetPropertyValue(nameof(PremiseName), ref fPremiseName, value); } }
        /// <summary>
        /// This class holds no reference to a Sale, contract or call plan, so any tie to one has to
        /// go through strings such as this identifier, the order numbers or the serial number.
        /// </summary>
        string fServiceIdentifier;
        public string ServiceIdentifier { get { return fServiceIdentifier; } set { SetPropertyValue(nameof(ServiceIdentifier), ref fServiceIdentifier, value); } }
        string fOrderNumber;
        public string OrderNumber { get { return fOrderNumber; } set { SetPropertyValue(nameof(OrderNumber), ref fOrderNumber, value); } }
        /// <summary>
        /// A string, unlike LineNumber, so it is compared as text and not as a number.
        /// </summary>
        string fOrderLineNumber;
        public string OrderLineNumber { get { return fOrderLineNumber; } set { SetPropertyValue(nameof(OrderLineNumber), ref fOrderLineNumber, value); } }
        /// <summary>
        /// The line and its invoice each store a period as text, and nothing keeps the two equal.
        /// </summary>
        string fPeriod;
        public string Period { get { return fPeriod; } set { SetPropertyValue(nameof(Period), ref fPeriod, value); } }
        /// <summary>
        /// Nullable, so a line without a submission date stores null rather than a default date.
        /// </summary>
        DateTime? fSubmissionDate;
        public DateTime? SubmissionDate { get { return fSubmissionDate; } set { SetPropertyValue(nameof(SubmissionDate), ref fSubmissionDate, value); } }
        /// <summary>
        /// Nullable for the same reason as SubmissionDate.
        /// </summary>
        DateTime? fProvisionDate;
        public DateTime? ProvisionDate { get { return fProvisionDate; } set { SetPropertyValue(nameof(ProvisionDate), ref fProvisionDate, value); } }
        string fCustomerName;
        public string CustomerName { get { return fCustomerName; } set { SetPropertyValue(nameof(CustomerName), ref fCustomerName, value); } }
        string fBillingAccount;
        public string BillingAccount { get { return fBillingAccount; } set { SetPropertyValue(nameof(BillingAccount), ref fBillingAccount, value); } }
        /// <summary>
        /// Product category, description, part number and network are free text with no link to
        /// Part or VendorServiceProduct.
        /// </summary>
        string fProductCategory;
        public string ProductCategory { get { return fProductCategory; } set { SetPropertyValue(nameof(ProductCategory), ref fProductCategory, value); } }
        string fProductDesc;
        public string ProductDesc { get { return fProductDesc; } set { SetPropertyValue(nameof(ProductDesc), ref fProductDesc, value); } }
        string fPartNumber;
        public string PartNumber { get { return fPartNumber; } set { SetPropertyValue(nameof(PartNumber), ref fPartNumber, value); } }
        string fNetwork;
        public string Network { get { return fNetwork; } set { SetPropertyValue(nameof(Network), ref fNetwork, value); } }
        /// <summary>
        /// Price and SalePrice are stored separately, and neither is computed from the other here.
        /// </summary>
        decimal fPrice;
        public decimal Price { get { return fPrice; } set { SetPropertyValue(nameof(Price), ref fPrice, value); } }
        decimal fSalePrice;
        public decimal SalePrice { get { return fSalePrice; } set { SetPropertyValue(nameof(SalePrice), ref fSalePrice, value); } }
        /// <summary>
        /// Commission type, plan element and sales type are text values that are not checked
        /// against any list.
        /// </summary>
        string fCommissionType;
        public string CommissionType { get { return fCommissionType; } set { SetPropertyValue(nameof(CommissionType), ref fCommissionType, value); } }
        string fPlanElement;
        public string PlanElement { get { return fPlanElement; } set { SetPropertyValue(nameof(PlanElement), ref fPlanElement, value); } }
        string fSalesType;
        public string SalesType { get { return fSalesType; } set { SetPropertyValue(nameof(SalesType), ref fSalesType, value); } }
        /// <summary>
        /// Held as a string, so it is neither parsed nor range-checked here.
        /// </summary>
        string fSubmissionCompletionPercent;
        public string SubmissionCompletionPercent { get { return fSubmissionCompletionPercent; } set { SetPropertyValue(nameof(SubmissionCompletionPercent), ref fSubmissionCompletionPercent, value); } }
        decimal fQuantity;
        public decimal Quantity { get { return fQuantity; } set { SetPropertyValue(nameof(Quantity), ref fQuantity, value); } }
        /// <summary>
        /// BaseREM, Multiplier and BundleBonus are stored beside CommissionPayable, but the class
        /// does not recompute the payable from them.
        /// </summary>
        decimal fBaseREM;
        public decimal BaseREM { get { return fBaseREM; } set { SetPropertyValue(nameof(BaseREM), ref fBaseREM, value); } }
        decimal fMultiplier;
        public decimal Multiplier { get { return fMultiplier; } set { SetPropertyValue(nameof(Multiplier), ref fMultiplier, value); } }
        decimal fBundleBonus;
        public decimal BundleBonus { get { return fBundleBonus; } set { SetPropertyValue(nameof(BundleBonus), ref fBundleBonus, value); } }
        decimal fCommissionPayable;
        public decimal CommissionPayable { get { return fCommissionPayable; } set { SetPropertyValue(nameof(CommissionPayable), ref fCommissionPayable, value); } }
        /// <summary>
        /// CommissionGST and CommissionPayableIncGST are stored too, and nothing checks that the
        /// payable plus the GST equals the inc-GST figure; EqualsPlusMinus can make that comparison
        /// within a tolerance.
        /// </summary>
        decimal fCommissionGST;
        public decimal CommissionGST { get { return fCommissionGST; } set { SetPropertyValue(nameof(CommissionGST), ref fCommissionGST, value); } }
        decimal fCommissionPayableIncGST;
        public decimal CommissionPayableIncGST { get { return fCommissionPayableIncGST; } set { SetPropertyValue(nameof(CommissionPayableIncGST), ref fCommissionPayableIncGST, value); } }
        string fVendorComments;
        public string VendorComments { get { return fVendorComments; } set { SetPropertyValue(nameof(VendorComments), ref fVendorComments, value); } }
        /// <summary>
        /// Non-nullable integers, so a line that lacks one of these values holds 0 and cannot be
        /// told apart from a real zero.
        /// </summary>
        int fContractTerm;
        public int ContractTerm { get { return fContractTerm; } set { SetPropertyValue(nameof(ContractTerm), ref fContractTerm, value); } }
        int fDaysRemainingInPriorContractOfProvisioningDate;
        public int DaysRemainingInPriorContractOfProvisioningDate { get { return fDaysRemainingInPriorContractOfProvisioningDate; } set { SetPropertyValue(nameof(DaysRemainingInPriorContractOfProvisioningDate), ref fDaysRemainingInPriorContractOfProvisioningDate, value); } }
        int fCompensationWeek;
        public int CompensationWeek { get { return fCompensationWeek; } set { SetPropertyValue(nameof(CompensationWeek), ref fCompensationWeek, value); } }
        string fBundleServicesAdded;
        public string BundleServicesAdded { get { return fBundleServicesAdded; } set { SetPropertyValue(nameof(BundleServicesAdded), ref fBundleServicesAdded, value); } }
        string fShaped;
        public string Shaped { get { return fShaped; } set { SetPropertyValue(nameof(Shaped), ref fShaped, value); } }
        /// <summary>
        /// A real bool, while the similar-looking Shaped and BundleServicesAdded are kept as text.
        /// </summary>
        bool fHardwareSuppliedFlag;
        public bool HardwareSuppliedFlag { get { return fHardwareSuppliedFlag; } set { SetPropertyValue(nameof(HardwareSuppliedFlag), ref fHardwareSuppliedFlag, value); } }
        string fSerialNumber;
        public string SerialNumber { get { return fSerialNumber; } set { SetPropertyValue(nameof(SerialNumber), ref fSerialNumber, value); } }
        /// <summary>
        /// Subscription, access and product family values are stored as given.
        /// </summary>
        string fSubscriptionCategory;
        public string SubscriptionCategory { get { return fSubscriptionCategory; } set { SetPropertyValue(nameof(SubscriptionCategory), ref fSubscriptionCategory, value); } }
        string fAccessType;
        public string AccessType { get { return fAccessType; } set { SetPropertyValue(nameof(AccessType), ref fAccessType, value); } }
        string fProductFamilyCode;
        public string ProductFamilyCode { get { return fProductFamilyCode; } set { SetPropertyValue(nameof(ProductFamilyCode), ref fProductFamilyCode, value); } }
        string fProductFamilyDescription;
        public string ProductFamilyDescription { get { return fProductFamilyDescription; } set { SetPropertyValue(nameof(ProductFamilyDescription), ref fProductFamilyDescription, value); } }
        string fCustomerBusinessUnit;
        public string CustomerBusinessUnit { get { return fCustomerBusinessUnit; } set { SetPropertyValue(nameof(CustomerBusinessUnit), ref fCustomerBusinessUnit, value); } }
        /// <summary>
        /// Stored, not derived; TaxRate below turns an inc-GST amount into this basis, so 110 ×
        /// TaxRate gives 100 once rounded to cents, because the decimal quotient of 1 / 1.1 is
        /// itself rounded.
        /// </summary>
        decimal fAmountExGST;
        public decimal AmountExGST { get { return fAmountExGST; } set { SetPropertyValue(nameof(AmountExGST), ref fAmountExGST, value); } }

        // Factor from an amount incl. 10% GST to the amount ex GST.
        public decimal TaxRate => 1m / 1.1m;

        // Brackets both parts so that a Contains match of line 1 cannot match line 10.
        public static string GetUniqueIDInvoicePart(string invoiceNumber, int line)
        {
            return "|" + invoiceNumber + "|" + line + "|";
        }

        public void UpdateDetails()
        {
            // With Invoice null the ?. passes null and an ID is still built; nothing in this class
            // calls this method on its own, so it has to run again whenever Invoice, its
            // ReferenceNumber or LineNumber changes.
            UniqueID = GetUniqueIDInvoicePart(Invoice?.ReferenceNumber, LineNumber);
        }

        /// <summary>
        /// Root holder; SupplierCommissionPayment.Fields.UniqueID is the path used to find a line
        /// by its derived ID.
        /// </summary>
        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty UniqueID => new OperandProperty(GetNestedName("UniqueID"));
        }
    }
}
