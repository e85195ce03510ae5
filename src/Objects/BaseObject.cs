using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    // Common base of the persistent classes: key, GUID and audit fields.
    public abstract class BaseObject : PersistentBase
    {
        /// <summary>
        /// Raised only by the Override methods and never cleared, so an override holds for every
        /// later save of this instance.
        /// </summary>
        bool createdOverridden;
        bool modifiedOverridden;

        protected BaseObject(Session session) : base(session)
        {
        }

        int fID;
        /// <summary>
        /// Key(true) has XPO generate the ID when the object is first saved.
        /// </summary>
        [Key(true)]
        public int ID { get { return fID; } set { SetPropertyValue(nameof(ID), ref fID, value); } }
        Guid fGUID;
        public Guid GUID { get { return fGUID; } set { SetPropertyValue(nameof(GUID), ref fGUID, value); } }
        int fCreatedBy;
        public int CreatedBy { get { return fCreatedBy; } set { SetPropertyValue(nameof(CreatedBy), ref fCreatedBy, value); } }
        DateTime fCreatedOn;
        public DateTime CreatedOn { get { return fCreatedOn; } set { SetPropertyValue(nameof(CreatedOn), ref fCreatedOn, value); } }
        int fLastModifiedBy;
        public int LastModifiedBy { get { return fLastModifiedBy; } set { SetPropertyValue(nameof(LastModifiedBy), ref fLastModifiedBy, value); } }
        DateTime fLastModifiedOn;
        public DateTime LastModifiedOn { get { return fLastModifiedOn; } set { SetPropertyValue(nameof(LastModifiedOn), ref fLastModifiedOn, value); } }

        // False stops the audit stamping in OnSaving (used by migrations).
        [NonPersistent]
        public bool IsAuditing { get; set; } = true;

        /// <summary>
        /// Asks the session, so the flag is still true during OnSaving of the first save; that is
        /// how OnSaving tells an insert from an update.
        /// </summary>
        public bool IsNew => Session.IsNewObject(this);

        /// <summary>
        /// A direct cast, so it throws InvalidCastException when the object lives in a plain
        /// Session rather than a UnitOfWork.
        /// </summary>
        public new UnitOfWork Session => (UnitOfWork)base.Session;

        /// <summary>
        /// Null when the session is not an ExpandSession, unlike the Session property above, which
        /// throws.
        /// </summary>
        public ExpandSession ISession => base.Session as ExpandSession;

        public void OverrideCreatedBy(int createdBy, DateTime createdOn)
        {
            CreatedBy = createdBy;
            CreatedOn = createdOn;
            createdOverridden = true;
        }

        public void OverrideModifiedBy(int modifiedBy, DateTime modifiedOn)
        {
            LastModifiedBy = modifiedBy;
            LastModifiedOn = modifiedOn;
            modifiedOverridden = true;
        }

        public void Delete(bool force)
        {
            Delete();
        }

        protected override void AfterConstruction()
        {
            base.AfterConstruction();
            // AfterConstruction runs only for objects created in code, not for objects loaded from
            // the database, so a stored GUID is never replaced here.
            GUID = Guid.NewGuid();
        }

        protected override void OnSaving()
        {
            base.OnSaving();
            if (IsAuditing)
            {
                // Without an ExpandSession the stamps record user -1.
                int userId = (base.Session as ExpandSession)?.UserId ?? -1;
                // One timestamp for both stamps, so on a first save CreatedOn equals
                // LastModifiedOn; it is local time, not UTC.
                DateTime now = DateTime.Now;
                // Created fields are set only on insert and are left alone on later saves.
                if (IsNew && !createdOverridden)
                {
                    CreatedBy = userId;
                    CreatedOn = now;
                }
                // Modified fields are set on every save, the first one included.
                if (!modifiedOverridden)
                {
                    LastModifiedBy = userId;
                    LastModifiedOn = now;
                }
            }
        }

        // Criteria paths of the class's members; a nested holder prefixes its reference path.
        public class FieldsClass : OperandProperty
        {
            public FieldsClass()
            {
            }

            public FieldsClass(string propertyName) : base(propertyName)
            {
            }

            protected string GetNestedName(string name)
            {
                // The root holder has an empty name and gives "Code"; a holder built with "Part"
                // gives "Part.Code", which is how Material.Fields.Part.Code reaches across the
                // reference.
                return string.IsNullOrEmpty(PropertyName) ? name : PropertyName + "." + name;
            }

            public OperandProperty ID => new OperandProperty(GetNestedName("ID"));
            public OperandProperty GUID => new OperandProperty(GetNestedName("GUID"));
        }
    }
}
