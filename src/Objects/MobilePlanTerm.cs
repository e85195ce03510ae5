/*
 * Persistent plan term in tblMobilePlanTerm: a display title and the term's length in months.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobilePlanTerm")]
    public class MobilePlanTerm : BaseObject
    {
        public MobilePlanTerm(Session session) : base(session)
        {
        }

        string fTitle;
        public string Title { get { return fTitle; } set { SetPropertyValue(nameof(Title), ref fTitle, value); } }
        int fMonths;
        /// <summary>
        /// An integer kept apart from Title, so the term length can be used in arithmetic without
        /// parsing text.
        /// </summary>
        public int Months { get { return fMonths; } set { SetPropertyValue(nameof(Months), ref fMonths, value); } }
    }
}
