/*
 * Static factories that create the typed-dataset table adapters and bind each one to an OLE DB
 * connection supplied by the caller.
 */
using System.Data.OleDb;
using Expand.Data.ZentemexImporter.tbsdcoreDataSetTableAdapters;

namespace Expand.Data.ZentemexImporter
{
public class DataAdapterHelper
{
	public static TelstraDataTableAdapter CreateTelstraDataTableAdapter(OleDbConnection conn)
	{
		var ta = new TelstraDataTableAdapter();
		// Queries run through the caller's connection, so both adapters can work against the same
		// database.
		ta.Connection = conn;
		return ta;
	}
	
	public static TelstraDataGroupedTableAdapter CreateTelstraDataGroupedTableAdapter(OleDbConnection conn)
	{
		var ta = new TelstraDataGroupedTableAdapter();
		ta.Connection = conn;
		return ta;
	}
}
}
