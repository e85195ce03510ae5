/*
 * Finds reference columns whose values point at no existing row, and repairs them. It uses the XPO
 * class model of BaseObject's assembly to know which columns reference which tables. Start reads
 * the table and foreign key lists over the connection from DbUtilBase and logs them when
 * LogResults is set. It then visits each persistent, non-abstract class whose table exists and
 * which lacks ExcludeFromReferentialCheck. For each reference property it selects the distinct
 * unmatched values and sets each one to null, deleting the rows instead once a particular OLE DB
 * error marks the property as restricted. It then clears ObjectType values that match no
 * XPObjectType row.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using Expand.Attributes.Data;
using Expand.Data.Objects;
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using static Expand.Data.DatalayerHelper;

namespace Expand.Data.Db
{
    public class DbReferentialCheck : DbUtilBase
    {

        public DbReferentialCheck(string server, string database, string username, string password) : base(server, database, username, password)
        {
        }

        public void Start()
        {
            XPDictionary xpd = new ReflectionDictionary();
            // Registers the persistent classes of BaseObject's assembly in a reflection dictionary
            // of its own, which supplies the table, column and reference data used below.
            xpd.GetDataStoreSchema(typeof(BaseObject).Assembly);


            Open();
            // The foreign key list is only written to the log; the checks below rely on the class
            // model and the table list.
            var tbl_keys = cn.GetSchema("ForeignKeys");
            var tbl_tables = cn.GetSchema("Tables");
            Close();
            if (LogResults)
            {
                DbUtilBase.LogDataTable(tbl_tables, LogFile);
                DbUtilBase.LogDataTable(tbl_keys, LogFile);
            }

            foreach (var item in xpd.Classes)
            {
                var ci = (XPClassInfo)item;
                if (ci.IsAbstract)
                    continue;
                if (ci.FindAttributeInfo(typeof(ExcludeFromReferentialCheck)) != null)
                    continue;
                {
                    // Filtering the table list by name tests whether the class's table exists in
                    // the database.
                    tbl_tables.DefaultView.RowFilter = "TABLE_NAME = '" + ci.TableName + "'";
                    if (ci.IsPersistent & tbl_tables.DefaultView.Count > 0)
                    {
                        foreach (XPMemberInfo mi in ci.ObjectProperties)
                        {
                            // Only properties that reference another persistent class are checked.
                            if (mi.ReferenceType is null)
                                continue;
                            using (var dt = new DataTable())
                            {
                                Open();
                                // With ParentTable mapping the class shares a table with its base
                                // class, so only rows whose ObjectType is this class's
                                // XPObjectType id are examined. When the base is BaseObject
                                // itself, rows with a null ObjectType are included as well.
                                if (ci.TableMapType == MapInheritanceType.ParentTable)
                                {
                                    cmd.CommandText = string.Format("SELECT OID FROM XPObjectType WHERE TypeName='{0}'", ci.ClassType.FullName);
                                    object objectType = cmd.ExecuteScalar();

                                    if (ci.BaseClass.ClassType == typeof(BaseObject))
                                    {
                                        // The left join keeps rows with no match in the referenced
                                        // table, the null test skips empty references, and GROUP
                                        // BY lists each dangling value once; for example, two rows
                                        // holding 42 with no key 42 in the referenced table give a
                                        // single row with 42.
                                        cmd.CommandText = string.Format("SELECT [t0].[{0}] FROM [{1}] AS [t0] LEFT JOIN [{2}] AS [t1] ON [t0].[{0}]=[t1].[{3}] WHERE ([t0].ObjectType={4} OR [t0].ObjectType IS NULL) AND [t1].[{3}] IS NULL AND NOT [t0].[{0}] IS NULL GROUP BY [t0].[{0}];",
                                            new object[] { mi.MappingField, ci.TableName, mi.ReferenceType.TableName, mi.ReferenceType.KeyProperty.MappingField, objectType });
                                    }
                                    else
                                    {
                                        cmd.CommandText = string.Format("SELECT [t0].[{0}] FROM [{1}] AS [t0] LEFT JOIN [{2}] AS [t1] ON [t0].[{0}]=[t1].[{3}] WHERE [t0].ObjectType={4} AND [t1].[{3}] IS NULL AND NOT [t0].[{0}] IS NULL GROUP BY [t0].[{0}];",
                                            new object[] { mi.MappingField, ci.TableName, mi.ReferenceType.TableName, mi.ReferenceType.KeyProperty.MappingField, objectType });
                                    }
                                }
                                else
                                {
                                    cmd.CommandText = string.Format("SELECT [t0].[{0}] FROM [{1}] AS [t0] LEFT JOIN [{2}] AS [t1] ON [t0].[{0}]=[t1].[{3}] WHERE [t1].[{3}] IS NULL AND NOT [t0].[{0}] IS NULL GROUP BY [t0].[{0}];",
                                            new object[] { mi.MappingField, ci.TableName, mi.ReferenceType.TableName, mi.ReferenceType.KeyProperty.MappingField });
                                }

                                // This flag is set per reference property, not per row: once set
                                // it stays set, so each later value of this property is also
                                // deleted after its update attempt.
                                bool isRestricted = false;
                                try
                                {
                                    RaiseLogEvent("Executing " + cmd.CommandText);

                                    dt.Load(cmd.ExecuteReader());
                                    RaiseLogEvent((ci.ClassType != null ? ci.ClassType.Name : ci.FullName) + " - Table " + ci.TableName + " for " + mi.MappingField + " (" + dt.Rows.Count + " rows)");
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        // String keys are wrapped in single quotes with inner
                                        // quotes doubled; other values are inserted as their
                                        // ToString gives them.
                                        cmd.CommandText = string.Format("UPDATE [{0}] SET [{0}].[{1}] = Null WHERE [{0}].[{1}] = {2};",
                                            new object[] { ci.TableName, mi.MappingField, mi.ReferenceType.KeyProperty.StorageType == typeof(string) ? "'" + row[0].ToString().Replace("'", "''") + "'" : row[0] });
                                        RaiseLogEvent("Executing " + cmd.CommandText);
                                        try
                                        {
                                            cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            // One OLE DB error code marks the property as
                                            // restricted so its rows are deleted; another code is
                                            // ignored without logging; any other error is logged.
                                            if (ex is OleDbException dbException)
                                            {
                                                if (dbException.ErrorCode == -2147467259)
                                                {
                                                    isRestricted = true;
                                                }
                                                else if (dbException.ErrorCode != -2147217865)
                                                {
                                                    RaiseLogEvent(dbException.ErrorCode + " - " + dbException.Message, ex);
                                                }
                                            }
                                            else
                                            {
                                                RaiseLogEvent(ex.Message);
                                            }
                                        }
                                        try
                                        {
                                            // The delete removes every row of this table that
                                            // holds the dangling value, not just one.
                                            if (isRestricted)
                                            {
                                                cmd.CommandText = string.Format("DELETE FROM [{0}] WHERE [{0}].[{1}] = {2};",
                                                    new object[] { ci.TableName, mi.MappingField, mi.ReferenceType.KeyProperty.StorageType == typeof(string) ? "'" + row[0].ToString().Replace("'", "''") + "'" : row[0] });
                                                cmd.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (ex is OleDbException dbException)
                                            {
                                                if (dbException.ErrorCode == -2147467259)
                                                {
                                                    isRestricted = true;
                                                }
                                                else if (dbException.ErrorCode != -2147217865)
                                                {
                                                    RaiseLogEvent(dbException.ErrorCode + " - " + dbException.Message, ex);
                                                }
                                            }
                                            else
                                            {
                                                RaiseLogEvent(ex.Message);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure of the select itself ends work on this property,
                                    // with the same error codes handled as for the updates.
                                    if (ex is OleDbException dbException)
                                    {
                                        if (dbException.ErrorCode == -2147467259)
                                        {
                                            isRestricted = true;
                                        }
                                        else if (dbException.ErrorCode != -2147217865)
                                        {
                                            RaiseLogEvent(dbException.ErrorCode + " - " + dbException.Message, ex);
                                        }
                                    }
                                    else
                                    {
                                        RaiseLogEvent(ex.Message);
                                    }
                                }
                                // Runs after the catch, so the connection is closed even when the
                                // select failed.
                                Close();
                            }
                        }
                        // Object Types
                        Open();
                        // Runs once for each checked class, even one without reference properties.
                        // Rows whose ObjectType is already null are not matched by NOT IN and stay
                        // as they are.
                        cmd.CommandText = string.Format("UPDATE [" + ci.TableName + "] SET ObjectType=null WHERE ObjectType NOT IN (SELECT Oid FROM XPObjectType)");

                        try
                        {
                            RaiseLogEvent("Executing " + cmd.CommandText);

                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            RaiseLogEvent(ex.Message);
                        }
                        finally
                        {
                            // The connection is closed whether or not the update failed; errors
                            // here are only logged.
                            Close();
                        }
                    }
                }
            }
        }
    }
}
