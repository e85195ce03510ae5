/*
 * Compares XPO's persistent classes from the BaseObject assembly with the live SQL Server schema
 * and changes key columns in place. For each persistent class whose table exists, every reference
 * property whose column exists and whose target key is not a string is altered to INT. Each schema
 * read and each ALTER opens and closes the inherited connection around itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Expand.Data.Objects;

namespace Expand.Data.Db
{
    public class DbSchemaCheck : DbUtilBase
    {

        public DbSchemaCheck(string server, string database, string username, string password) : base(server, database,
            username, password)
        {
        }

        public void Start()
        {
            // Gets the Xpo Dictionary for the database
            XPDictionary xpDictionary = new ReflectionDictionary();
            // GetDataStoreSchema fills the dictionary with class metadata for the types in that
            // assembly, which the loop below walks.
            xpDictionary.GetDataStoreSchema(new[] { typeof(BaseObject).Assembly }
            );

            // Get the current database information
            Open();
            // Foreign keys are read only for logging; nothing below uses them.
            DataTable foreignKeys = cn.GetSchema("ForeignKeys");
            DataTable tables = cn.GetSchema("Tables");
            Close();
            if (LogResults)
            {
                LogDataTable(tables, LogFile);
                LogDataTable(foreignKeys, LogFile);
            }

            // Loop each entity in the database, but only if its in the xpo dictionary
            foreach (XPClassInfo entity in xpDictionary.Classes)
                if (entity.IsPersistent)
                {
                    // The row filter makes DefaultView.Count act as an existence test for the
                    // class's table.
                    tables.DefaultView.RowFilter = "TABLE_NAME = '" + entity.TableName + "'";

                    Open();
                    // The restrictions are catalog, owner and table name, so only this table's
                    // columns come back. The read happens even when the table is absent.
                    var columns = cn.GetSchema("Columns", new[] { null, null, entity.TableName });
                    Close();
                    if (tables.DefaultView.Count > 0)
                        foreach (XPMemberInfo m in entity.ObjectProperties)
                        {
                            columns.DefaultView.RowFilter = "COLUMN_NAME = '" + m.MappingField + "'";
                            // Only a reference whose column exists in the table is altered.
                            if (m.ReferenceType != null && columns.DefaultView.Count > 0)
                                if (m.ReferenceType.KeyProperty.StorageType != typeof(string))
                                {
                                    Open();
                                    // Close in finally stops the connection staying open if the
                                    // ALTER fails, though the exception still ends Start.
                                    try
                                    {
                                        cmd.CommandText = "ALTER TABLE [" + entity.TableName?.Replace("]", "]]") + "] ALTER COLUMN [" +
                                                          m.MappingField?.Replace("]", "]]") + "] INT";
                                        cmd.ExecuteNonQuery();
                                    }
                                    finally
                                    {
                                        Close();
                                    }
                                }
                        }
                }
        }

    }
}
