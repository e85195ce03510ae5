/*
 * Persistent mobile plan in tblMobilePlan with a title; contracts and commission rows refer to it.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobilePlan")]
    public class MobilePlan : BaseObject
    {
        public MobilePlan(Session session) : base(session)
        {
        }

        string fTitle;
        public string Title { get { return fTitle; } set { SetPropertyValue(nameof(Title), ref fTitle, value); } }
    }
}
