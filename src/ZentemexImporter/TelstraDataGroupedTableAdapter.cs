/*
 * Holds only an OleDb connection that callers set and read; it runs no queries.
 */
using System.Data.OleDb;

namespace Expand.Data.ZentemexImporter.tbsdcoreDataSetTableAdapters
{
    public class TelstraDataGroupedTableAdapter
    {
        public OleDbConnection Connection { get; set; }
    }
}
