/*
 * Persistent MRO term in tblMobileMROTerm with only base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobileMROTerm")]
    public class MobileMROTerm : BaseObject
    {
        public MobileMROTerm(Session session) : base(session)
        {
        }
    }
}
