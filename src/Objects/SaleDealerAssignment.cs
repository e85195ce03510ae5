/*
 * Persistent sale-to-dealer assignment in tblSaleDealerAssignment with only base fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblSaleDealerAssignment")]
    public class SaleDealerAssignment : BaseObject
    {
        public SaleDealerAssignment(Session session) : base(session)
        {
        }
    }
}
