/*
 * Persistent phone in tblMobilePhone holding only a description; contracts refer to it and keep
 * their own serial numbers.
 */
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblMobilePhone")]
    public class MobilePhone : BaseObject
    {
        public MobilePhone(Session session) : base(session)
        {
        }

        string fDescription;
        public string Description { get { return fDescription; } set { SetPropertyValue(nameof(Description), ref fDescription, value); } }
    }
}
