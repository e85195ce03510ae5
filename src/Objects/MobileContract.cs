/*
 * Persistent mobile contract in tblMobileContract attached to a Sale and a VendorService. It
 * records the chosen plan, plan term and call spend, the MRO rate, MRO term and ex-GST price, and
 * the phone with its serial number. It also holds a client reference and the plan gross profit.
 * The plan, term and call spend references are the same three types that MobilePlanCommission rows
 * are keyed on, though this class makes no lookup between them. IsMigrated is only stored here.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobileContract")]
    public class MobileContract : BaseObject
    {
        public MobileContract(Session session) : base(session)
        {
        }

        bool fIsMigrated;
        public bool IsMigrated { get { return fIsMigrated; } set { SetPropertyValue(nameof(IsMigrated), ref fIsMigrated, value); } }
        Sale fSale;
        public Sale Sale { get { return fSale; } set { SetPropertyValue(nameof(Sale), ref fSale, value); } }
        MobilePlanCallSpend fPlanCallSpend;
        public MobilePlanCallSpend PlanCallSpend { get { return fPlanCallSpend; } set { SetPropertyValue(nameof(PlanCallSpend), ref fPlanCallSpend, value); } }
        MobilePlanTerm fPlanTerm;
        public MobilePlanTerm PlanTerm { get { return fPlanTerm; } set { SetPropertyValue(nameof(PlanTerm), ref fPlanTerm, value); } }
        MobilePlan fPlan;
        public MobilePlan Plan { get { return fPlan; } set { SetPropertyValue(nameof(Plan), ref fPlan, value); } }
        MobileMRORate fMRORate;
        public MobileMRORate MRORate { get { return fMRORate; } set { SetPropertyValue(nameof(MRORate), ref fMRORate, value); } }
        MobileMROTerm fMROTerm;
        public MobileMROTerm MROTerm { get { return fMROTerm; } set { SetPropertyValue(nameof(MROTerm), ref fMROTerm, value); } }
        /// <summary>
        /// A plain stored decimal; no tax is applied or removed in this class.
        /// </summary>
        decimal fMROPriceEx;
        public decimal MROPriceEx { get { return fMROPriceEx; } set { SetPropertyValue(nameof(MROPriceEx), ref fMROPriceEx, value); } }
        VendorService fVendorService;
        public VendorService VendorService { get { return fVendorService; } set { SetPropertyValue(nameof(VendorService), ref fVendorService, value); } }
        /// <summary>
        /// The serial is kept on the contract rather than on MobilePhone, which holds only a
        /// description, so one MobilePhone row can serve many contracts.
        /// </summary>
        string fPhoneSerialNumber;
        public string PhoneSerialNumber { get { return fPhoneSerialNumber; } set { SetPropertyValue(nameof(PhoneSerialNumber), ref fPhoneSerialNumber, value); } }
        string fClientReference;
        public string ClientReference { get { return fClientReference; } set { SetPropertyValue(nameof(ClientReference), ref fClientReference, value); } }
        MobilePhone fPhone;
        public MobilePhone Phone { get { return fPhone; } set { SetPropertyValue(nameof(Phone), ref fPhone, value); } }
        decimal fPlanGrossProfit;
        /// <summary>
        /// Stored as set; nothing in this class computes it from the plan or the MRO price.
        /// </summary>
        public decimal PlanGrossProfit { get { return fPlanGrossProfit; } set { SetPropertyValue(nameof(PlanGrossProfit), ref fPlanGrossProfit, value); } }
    }
}
