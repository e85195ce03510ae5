/*
 * Persists a user account in tblUser through XPO: login name, password fields, role and status
 * flags, a dealer link and counters for activity and failed password attempts. Every setter goes
 * through SetPropertyValue, so XPO marks the object as changed and saves the new value on the next
 * commit. GetReminderCriteria builds a filter for other classes that point at a User. The static
 * Fields object gives typed property operands, such as Fields.Username, for building criteria like
 * the username lookup in UserSession.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblUser")]
    public class User : BaseObject
    {
        public User(Session session) : base(session)
        {
        }

        string fUsername;
        public string Username { get { return fUsername; } set { SetPropertyValue(nameof(Username), ref fUsername, value); } }
        string fPassword;
        public string Password { get { return fPassword; } set { SetPropertyValue(nameof(Password), ref fPassword, value); } }
        string fPasswordHash;
        public string PasswordHash { get { return fPasswordHash; } set { SetPropertyValue(nameof(PasswordHash), ref fPasswordHash, value); } }
        /// <summary>
        /// Inactive, AllowLogin and the role flags are separate columns, and this class applies no
        /// rule that ties them together.
        /// </summary>
        bool fInactive;
        public bool Inactive { get { return fInactive; } set { SetPropertyValue(nameof(Inactive), ref fInactive, value); } }
        bool fIsSuperUser;
        public bool IsSuperUser { get { return fIsSuperUser; } set { SetPropertyValue(nameof(IsSuperUser), ref fIsSuperUser, value); } }
        bool fAllowLogin;
        public bool AllowLogin { get { return fAllowLogin; } set { SetPropertyValue(nameof(AllowLogin), ref fAllowLogin, value); } }
        bool fIsTechnician;
        public bool IsTechnician { get { return fIsTechnician; } set { SetPropertyValue(nameof(IsTechnician), ref fIsTechnician, value); } }
        bool fIsSalesPerson;
        public bool IsSalesPerson { get { return fIsSalesPerson; } set { SetPropertyValue(nameof(IsSalesPerson), ref fIsSalesPerson, value); } }
        Dealer fDealer;
        public Dealer Dealer { get { return fDealer; } set { SetPropertyValue(nameof(Dealer), ref fDealer, value); } }
        DateTime fLastActivityDate;
        public DateTime LastActivityDate { get { return fLastActivityDate; } set { SetPropertyValue(nameof(LastActivityDate), ref fLastActivityDate, value); } }
        DateTime fFailedPasswordAttemptWindowStart;
        public DateTime FailedPasswordAttemptWindowStart { get { return fFailedPasswordAttemptWindowStart; } set { SetPropertyValue(nameof(FailedPasswordAttemptWindowStart), ref fFailedPasswordAttemptWindowStart, value); } }
        int fFailedPasswordAttemptCount;
        public int FailedPasswordAttemptCount { get { return fFailedPasswordAttemptCount; } set { SetPropertyValue(nameof(FailedPasswordAttemptCount), ref fFailedPasswordAttemptCount, value); } }

        // Open reminders of the user's notes that are due by dueBefore.
        public static CriteriaOperator GetReminderCriteria(DateTime dueBefore, int userId)
        {
            // A GroupOperator with no type given joins its parts with AND. A row must match the
            // user's ID, have ReminderDue at or before dueBefore (an equal time counts) and have
            // ReminderDone false. "User.ID" follows the queried object's User reference to that
            // user's ID, so the criteria only fits classes that have a User property.
            return new GroupOperator(
                new BinaryOperator("User.ID", userId),
                new BinaryOperator("ReminderDue", dueBefore, BinaryOperatorType.LessOrEqual),
                new BinaryOperator("ReminderDone", false));
        }

        /// <summary>
        /// All callers share one instance, and each operand property builds a new OperandProperty
        /// on every read, so the instance keeps no state between calls.
        /// </summary>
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
            public OperandProperty AllowLogin => new OperandProperty(GetNestedName("AllowLogin"));
            public OperandProperty Inactive => new OperandProperty(GetNestedName("Inactive"));
            public OperandProperty IsTechnician => new OperandProperty(GetNestedName("IsTechnician"));
            public OperandProperty IsSalesPerson => new OperandProperty(GetNestedName("IsSalesPerson"));
        }
    }
}
