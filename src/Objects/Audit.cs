/*
 * Persistent audit record in tblAudit: an event name and its value, plus link fields naming a
 * table and the row there, by string ID or by GUID. Every setter goes through SetPropertyValue, so
 * XPO tracks each change for the next save.
 */
using System;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblAudit")]
    public class Audit : BaseObject
    {
        public Audit(Session session) : base(session)
        {
        }

        string fAuditEvent;
        public string AuditEvent { get { return fAuditEvent; } set { SetPropertyValue(nameof(AuditEvent), ref fAuditEvent, value); } }
        string fValue;
        public string Value { get { return fValue; } set { SetPropertyValue(nameof(Value), ref fValue, value); } }
        string fLinkID;
        public string LinkID { get { return fLinkID; } set { SetPropertyValue(nameof(LinkID), ref fLinkID, value); } }
        string fLinkTable;
        public string LinkTable { get { return fLinkTable; } set { SetPropertyValue(nameof(LinkTable), ref fLinkTable, value); } }
        Guid fLinkGuid;
        public Guid LinkGuid { get { return fLinkGuid; } set { SetPropertyValue(nameof(LinkGuid), ref fLinkGuid, value); } }
    }
}
