/*
 * Persistent class mapped to tblAnnouncement with only the base key and audit fields.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblAnnouncement")]
    public class Announcement : BaseObject
    {
        public Announcement(Session session) : base(session)
        {
        }
    }
}
