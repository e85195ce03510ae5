/*
 * Persistent MRO rate in tblMobileMRORate with only base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobileMRORate")]
    public class MobileMRORate : BaseObject
    {
        public MobileMRORate(Session session) : base(session)
        {
        }
    }
}
