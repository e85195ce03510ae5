/*
 * Persistent call plan product in tblCallPlanProduct, optionally tied to a VendorServiceProduct,
 * with description, plan type and title text. IsObsolete is only stored; nothing in this class
 * filters on it.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblCallPlanProduct")]
    public class CallPlanProduct : BaseObject
    {
        public CallPlanProduct(Session session) : base(session)
        {
        }

        VendorServiceProduct fVendorServiceProduct;
        public VendorServiceProduct VendorServiceProduct { get { return fVendorServiceProduct; } set { SetPropertyValue(nameof(VendorServiceProduct), ref fVendorServiceProduct, value); } }
        string fDescription;
        public string Description { get { return fDescription; } set { SetPropertyValue(nameof(Description), ref fDescription, value); } }
        string fPlanType;
        /// <summary>
        /// PlanType is free text rather than an enum, so its values are not checked.
        /// </summary>
        public string PlanType { get { return fPlanType; } set { SetPropertyValue(nameof(PlanType), ref fPlanType, value); } }
        string fTitle;
        public string Title { get { return fTitle; } set { SetPropertyValue(nameof(Title), ref fTitle, value); } }
        bool fIsObsolete;
        public bool IsObsolete { get { return fIsObsolete; } set { SetPropertyValue(nameof(IsObsolete), ref fIsObsolete, value); } }
    }
}
