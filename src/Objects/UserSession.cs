/*
 * Persists a client session in tblUserSession, keyed by a combined ConnectionKey. The read-only
 * HardwareKey and SessionId split the hardware and session parts out of that key on each read.
 * UserId looks up the User whose Username equals this session's Username, running a new query each
 * time it is read and giving 0 when no user matches.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblUserSession")]
    public class UserSession : BaseObject
    {
        public UserSession(Session session) : base(session)
        {
        }

        // The signed-in user, found by the Username that a new session is given.
        public int UserId => Session.FindObject<User>(User.Fields.Username == Username)?.ID ?? 0;
        string fConnectionKey;
        public string ConnectionKey { get { return fConnectionKey; } set { SetPropertyValue(nameof(ConnectionKey), ref fConnectionKey, value); } }
        string fUsername;
        public string Username { get { return fUsername; } set { SetPropertyValue(nameof(Username), ref fUsername, value); } }
        DateTime fLastActivity;
        public DateTime LastActivity { get { return fLastActivity; } set { SetPropertyValue(nameof(LastActivity), ref fLastActivity, value); } }
        bool fIsDisconnected;
        public bool IsDisconnected { get { return fIsDisconnected; } set { SetPropertyValue(nameof(IsDisconnected), ref fIsDisconnected, value); } }

        // ConnectionKey is "hardware|session".
        public string HardwareKey
        {
            get
            {
                // LastIndexOf splits at the final '|', so the hardware part may itself contain
                // '|': "AB|12|7" gives HardwareKey "AB|12". With no '|' the whole key is returned,
                // and a null key gives null.
                int i = ConnectionKey?.LastIndexOf('|') ?? -1;
                return i < 0 ? ConnectionKey : ConnectionKey.Substring(0, i);
            }
        }

        public int SessionId
        {
            get
            {
                int i = ConnectionKey?.LastIndexOf('|') ?? -1;
                // Only text after the last '|' that int.TryParse accepts counts: "AB|7" gives 7,
                // while "AB", "AB|x" or a null key give -1.
                return i >= 0 && int.TryParse(ConnectionKey.Substring(i + 1), out int id) ? id : -1;
            }
        }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            public OperandProperty Username => new OperandProperty(GetNestedName("Username"));
            public OperandProperty HardwareKey => new OperandProperty(GetNestedName("HardwareKey"));
            public OperandProperty SessionId => new OperandProperty(GetNestedName("SessionId"));
            public OperandProperty IsDisconnected => new OperandProperty(GetNestedName("IsDisconnected"));
        }
    }
}
