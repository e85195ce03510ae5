/*
 * Persistent note in tblNote owned by a User, with a subject, a description and an optional
 * reminder. ReminderDue is nullable, so a note without a reminder stores null. ReminderDone is a
 * separate flag that nothing here ties to the due date, so clearing one leaves the other as it is.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblNote")]
    public class Note : BaseObject
    {
        public Note(Session session) : base(session)
        {
        }

        User fUser;
        public User User { get { return fUser; } set { SetPropertyValue(nameof(User), ref fUser, value); } }
        string fSubject;
        public string Subject { get { return fSubject; } set { SetPropertyValue(nameof(Subject), ref fSubject, value); } }
        string fDescription;
        public string Description { get { return fDescription; } set { SetPropertyValue(nameof(Description), ref fDescription, value); } }
        DateTime? fReminderDue;
        public DateTime? ReminderDue { get { return fReminderDue; } set { SetPropertyValue(nameof(ReminderDue), ref fReminderDue, value); } }
        bool fReminderDone;
        public bool ReminderDone { get { return fReminderDone; } set { SetPropertyValue(nameof(ReminderDone), ref fReminderDone, value); } }

        public static FieldsClass Fields { get; } = new FieldsClass();

        public new class FieldsClass : BaseObject.FieldsClass
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            /// <summary>
            /// The path for date criteria such as Note.Fields.ReminderDue &lt;= now, combined with
            /// a ReminderDone test when only open reminders are wanted.
            /// </summary>
            public OperandProperty ReminderDue => new OperandProperty(GetNestedName("ReminderDue"));
        }
    }
}
