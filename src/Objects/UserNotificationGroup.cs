/*
 * Maps tblUserNotificationGroup; it adds no fields, so everything it stores comes from BaseObject.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblUserNotificationGroup")]
    public class UserNotificationGroup : BaseObject
    {
        public UserNotificationGroup(Session session) : base(session)
        {
        }
    }
}
