/*
 * Gives a new, unique id to each row whose id column repeats or is null, and leaves one row per
 * repeated id unchanged. ExecuteCommand first collects the codes of those rows into a map keyed by
 * id, with null ids gathered under -1, and does nothing more if the map is empty. Otherwise it
 * runs the first script through an external command-line process and waits for it to finish. It
 * then rewrites ids one row at a time, runs the second script the same way and deletes both
 * temporary script files. Both scripts come from DbScripts, with the table name swapped in for the
 * fixed name they contain.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Expand.My.Resources;
using Microsoft.VisualBasic.CompilerServices;
using static Expand.Data.DatalayerHelper;

namespace Expand.Data.Db
{
    public class DbDuplicateIndexCommand : DbUpgradeBaseCommand
    {

        // Properties
        private string CodeColumn;
        private string TableName = "";
        private string IdColumn = "";

        /// <summary>
        /// All three names are pasted into SQL inside square brackets.
        /// </summary>
        public DbDuplicateIndexCommand(string TableName, string IdColumn, string CodeColumn)
        {
            this.TableName = TableName;
            this.IdColumn = IdColumn;
            this.CodeColumn = CodeColumn;
        }

        protected override void ExecuteCommand(UnitOfWork Session)
        {
            // Rows whose id occurs more than once, ordered by id so each id's codes are grouped.
            var ds = Upgrader.ExecuteDbCommandQuery(Session, "SELECT [" + IdColumn + "], [" + CodeColumn + "] FROM [" + TableName + "] WHERE [" + IdColumn + "] IN (SELECT [" + IdColumn + "] FROM [" + TableName + "] GROUP BY [" + IdColumn + "] HAVING COUNT([" + IdColumn + "]) > 1) ORDER BY [" + IdColumn + "]", null);
            var codesById = new Dictionary<int, List<string>>();
            // No exception filter is passed, so a failed query throws; these checks only guard
            // against a missing result set.
            if (ds != null && ds.ResultSet != null && ds.ResultSet.Length > 0)
            {

                foreach (SelectStatementResultRow row in ds.ResultSet[0].Rows)
                {
                    var id = Conversions.ToInteger(row.Values[0]);
                    var code = Conversions.ToString(row.Values[1]);
                    if (!codesById.ContainsKey(id))
                    {
                        codesById.Add(id, new List<string>());
                    }
                    codesById[id].Add(code);
                }
            }
            // Nulls
            ds = Upgrader.ExecuteDbCommandQuery(Session, "SELECT [" + CodeColumn + "] FROM [" + TableName + "] WHERE [" + IdColumn + "] IS NULL", null);
            if (ds != null && ds.ResultSet != null && ds.ResultSet.Length > 0)
            {
                foreach (SelectStatementResultRow row in ds.ResultSet[0].Rows)
                {
                    // All null-id rows share the key -1, and each of them later gets a new id,
                    // because the skip of the first code applies only to keys of zero or more.
                    var id = -1;
                    var code = Conversions.ToString(row.Values[0]);
                    if (!codesById.ContainsKey(id))
                    {
                        codesById.Add(id, new List<string>());
                    }
                    codesById[id].Add(code);
                }
            }


            if (codesById != null && codesById.Count > 0)
            {
                // Create batch file
                var fnIdentityOff = Path.GetTempFileName();
                var fnIdentityOn = Path.GetTempFileName();
                File.WriteAllText(fnIdentityOff, DbScripts.tblkCostCodesSetIdIdentityOff.Replace("tblkCostCodes", TableName));
                File.WriteAllText(fnIdentityOn, DbScripts.tblkCostCodesSetIdIdentityOn.Replace("tblkCostCodes", TableName));
                // The datastore must be a ConnectionProviderSql, or this cast throws; its
                // connection string is handed to the script runner.
                var connectionString = ((ConnectionProviderSql)Upgrader.Datastore).ConnectionString;
                var sci0 = GetSqlCmdLineForFile(connectionString, fnIdentityOff);
                Upgrader.RaiseLogInfo("Running Command: " + sci0.FileName + " " + sci0.Arguments);
                using (var p0 = Process.Start(sci0))
                {
                    // Waiting makes the first script finish before any id is changed.
                    p0.WaitForExit();
                }

                foreach (KeyValuePair<int, List<string>> item in codesById)
                {
                    var codes = item.Value;
                    int offset = 0;
                    // For a repeated id the first listed code keeps the id; for example, id 7 with
                    // codes A, B and C leaves A at 7 and renumbers B and C.
                    if (item.Key >= 0 && codes.Count > 1)
                    {
                        offset = 1;
                    }
                    for (int i = offset; i < codes.Count; i++)
                    {
                        // MAX is read again for each row, so with a current maximum of 100, B
                        // becomes 101 and then C becomes 102.
                        var maxId = Conversions.ToInteger(Upgrader.ExecuteDbCommandScalar(Session, "SELECT MAX([" + IdColumn + "]) FROM [" + TableName + "]", null));
                        // One row is matched by its code and its duplicated (or null) id, so a row
                        // with the same code elsewhere, or a second row with this code and id, keeps
                        // its id.
                        Upgrader.ExecuteDbCommandNonQuery(Session, "UPDATE TOP (1) [" + TableName + "] SET [" + IdColumn + "]=" + (maxId + 1) + " WHERE [" + CodeColumn + "]='" + (codes[i] ?? "").Replace("'", "''") + "' AND [" + IdColumn + "]" + (item.Key >= 0 ? "=" + item.Key : " IS NULL"), null);
                    }
                }
                var sci1 = GetSqlCmdLineForFile(connectionString, fnIdentityOn);
                Upgrader.RaiseLogInfo("Running Command: " + sci1.FileName + " " + sci1.Arguments);
                using (var p1 = Process.Start(sci1))
                {
                    // The second script must finish before the temporary files are deleted below.
                    p1.WaitForExit();
                }
                File.Delete(fnIdentityOff);
                File.Delete(fnIdentityOn);
            }

        }
    }
}
