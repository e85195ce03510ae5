/*
 * Persistent dealer status in tblDealerStatus with a name and a partial-registration flag;
 * Dealer.Status refers to these rows.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblDealerStatus")]
    public class DealerStatus : BaseObject
    {
        public DealerStatus(Session session) : base(session)
        {
        }

        string fName;
        public string Name { get { return fName; } set { SetPropertyValue(nameof(Name), ref fName, value); } }
        bool fIsPartialRegistration;
        public bool IsPartialRegistration { get { return fIsPartialRegistration; } set { SetPropertyValue(nameof(IsPartialRegistration), ref fIsPartialRegistration, value); } }
    }
}
