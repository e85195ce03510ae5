/*
 * Persistent call spend level in tblMobilePlanCallSpend with a title; it is one of the three
 * references that MobilePlanCommission rows are keyed on.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobilePlanCallSpend")]
    public class MobilePlanCallSpend : BaseObject
    {
        public MobilePlanCallSpend(Session session) : base(session)
        {
        }

        string fTitle;
        public string Title { get { return fTitle; } set { SetPropertyValue(nameof(Title), ref fTitle, value); } }
    }
}
