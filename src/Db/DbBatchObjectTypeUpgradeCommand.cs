/*
 * Sets the XPO ObjectType column on rows of T's table that have none, using the Oid of T's object
 * type record. An optional legacy column and value narrow the update to matching rows, so
 * subclasses that share a table can be told apart by an older discriminator column. The SQL is
 * built as text when the step executes and is handed to the upgrader's non-query executor.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Expand.Data.Objects;

namespace Expand.Data.Db
{

    public class DbBatchObjectTypeUpgradeCommand<T> : DbUpgradeBaseCommand where T : BaseObject
    {

        private XPMemberInfo LegacyFieldMember;
        private OperandProperty LegacyField;
        private object LegacyValue;
        private XPClassInfo ClassInfo;

        /// <summary>
        /// Without a legacy field, the update covers every row whose ObjectType is null.
        /// </summary>
        public DbBatchObjectTypeUpgradeCommand(Func<Exception, bool> HandleException = null) : base()
        {
            this.HandleException = HandleException;
        }

        public DbBatchObjectTypeUpgradeCommand(OperandProperty LegacyField, object LegacyValue,
            Func<Exception, bool> HandleException = null) : base()
        {
            this.HandleException = HandleException;
            this.LegacyField = LegacyField;
            this.LegacyValue = LegacyValue;
        }

        protected override void OnUpgraderSet() => base.OnUpgraderSet();

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            ClassInfo = Session.GetClassInfo<T>();
            // Lookup underlying database field, cannot use aliases
            if (LegacyField is not null)
            {
                // An aliased property has no column of its own, so its PersistentAlias expression
                // is looked up as a member to reach a mapped field.
                LegacyFieldMember = ClassInfo.GetMember(LegacyField.PropertyName);
                if (LegacyFieldMember.IsAliased)
                {
                    PersistentAliasAttribute Attribute = (PersistentAliasAttribute)LegacyFieldMember.GetAttributeInfo(typeof(PersistentAliasAttribute));
                    if (Attribute != null)
                        LegacyFieldMember = ClassInfo.GetMember(Attribute.AliasExpression);
                }
            }

            string sqlcmd = "";
            sqlcmd += "UPDATE " + ClassInfo.TableName + " ";
            sqlcmd += "SET ObjectType=" + Session.GetObjectType(ClassInfo).Oid + " ";
            sqlcmd += "WHERE ObjectType IS NULL";
            if (LegacyFieldMember != null)
            {
                sqlcmd += " AND " + LegacyFieldMember.MappingField + "=";
                // A string value is quoted with its embedded quotes doubled, so O'Neil becomes
                // 'O''Neil'. An int is written as bare digits.
                if (LegacyValue is string)
                    sqlcmd += "'" + ((string)LegacyValue).Replace("'", "''") + "'";
                else if (LegacyValue is int)
                    sqlcmd += LegacyValue;
            }
            Upgrader.ExecuteDbCommandNonQuery(Session, sqlcmd, HandleException);
        }

        public static DbBatchObjectTypeUpgradeCommand<T> Create(OperandProperty LegacyField, object LegacyValue,
            Func<Exception, bool> HandleException = null)
        {
            return new DbBatchObjectTypeUpgradeCommand<T>(LegacyField, LegacyValue, HandleException);
        }
    }

}
