/*
 * Persists in tblUserHardware one hardware key per record, linked to a User, with an IsAuthorised
 * and an IsAccessDenied flag. Fields.HardwareKey gives an operand for finding records by key. The
 * key is a plain string, compared as stored; UserSession derives a value of the same name from its
 * ConnectionKey.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblUserHardware")]
    public class UserHardware : BaseObject
    {
        public UserHardware(Session session) : base(session)
        {
        }

        User fUser;
        public User User { get { return fUser; } set { SetPropertyValue(nameof(User), ref fUser, value); } }
        string fHardwareKey;
        public string HardwareKey { get { return fHardwareKey; } set { SetPropertyValue(nameof(HardwareKey), ref fHardwareKey, value); } }
        bool fIsAuthorised;
        /// <summary>
        /// IsAuthorised and IsAccessDenied are separate columns, so a record can hold any of the
        /// four combinations.
        /// </summary>
        public bool IsAuthorised { get { return fIsAuthorised; } set { SetPropertyValue(nameof(IsAuthorised), ref fIsAuthorised, value); } }
        bool fIsAccessDenied;
        public bool IsAccessDenied { get { return fIsAccessDenied; } set { SetPropertyValue(nameof(IsAccessDenied), ref fIsAccessDenied, value); } }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty HardwareKey => new OperandProperty(GetNestedName("HardwareKey"));
        }
    }
}
