/*
 * Presents a DevExpress spreadsheet Workbook as a grid of trimmed text cells, addressed by row and
 * by expected column name. Its typed readers return null, zero or false when a cell does not
 * parse. The expected columns are set with DefineColumns. IsColumnsMatched then checks the header
 * row against them and reorders them to the sheet's order, which the name indexer depends on. The
 * row count is cached until ResetRowCount, and CloseBook disposes the workbook so that the next
 * Book access starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Spreadsheet;
using System.IO;
using Expand.Data.Objects;

namespace Expand.Data.Importer
{
    public class ImportFile
    {
        Workbook fBook;

        /// <summary>
        /// Created lazily, so using Book after CloseBook gives a new empty workbook rather than
        /// failing. Each new workbook gets the simple CSV value detection.
        /// </summary>
        public Workbook Book { get { if (fBook == null) { fBook = new Workbook(); fBook.Options.Import.Csv.ValueTypeDetectMode = DevExpress.XtraSpreadsheet.Import.CsvValueTypeDetectMode.Simple; } return fBook; } }

        /// <summary>
        /// The result is a boxed bool. FileName and the cached row count change only when the load
        /// succeeds.
        /// </summary>
        public object LoadDocument(string FileName, System.IO.Stream stream, DocumentFormat Format)
        {
            if (Book.LoadDocument(stream, Format))
            {
                this.FileName = FileName;
                ResetRowCount();
                return true;
            }
            else
                return false;

        }

        int fSheetIndex;
        /// <summary>
        /// Sheet reads Book.Sheets at this index on every access, so changing the index redirects
        /// all later cell reads.
        /// </summary>
        public int SheetIndex
        {
            get { return fSheetIndex; }
            set { fSheetIndex = value; fSheet = null; }
        }

        Worksheet fSheet;

        public Worksheet Sheet { get { return (Worksheet)Book?.Sheets[SheetIndex]; } }
        public List<string> fColumns = new List<string>();
        int fRowCount = -1;
        string fFileName;

        public void ResetRowCount()
        {
            fRowCount = -1;
        }

        /// <summary>
        /// Counts the used range minus the header row, never below zero; for example, a used range
        /// of 121 rows gives 120 data rows. The value is cached until ResetRowCount is called.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (fRowCount == -1)
                    fRowCount = Math.Max(Sheet.GetUsedRange().RowCount - 1, 0); // data rows: the header row is not counted
                return fRowCount;
            }
        }

        public void DefineColumns(params string[] Columns)
        {
            fColumns.AddRange(Columns);
        }

        public List<string> Columns
        {
            get { return fColumns; }
        }

        /// <summary>
        /// Book is touched first, so this works even when no workbook exists yet; it creates an
        /// empty one and then disposes it.
        /// </summary>
        public void CloseBook()
        {
            Book.Dispose();
            fBook = null;
        }

        public string this[int row, int column]
        {
            get { return Sheet[row, column].Value.TextValue?.Trim(); }
        }

        public string FileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        public string this[int row, string columnName]
        {
            // The column position comes from Columns.IndexOf, so reads are correct only after
            // IsColumnsMatched has aligned Columns with the sheet.
            get { return Sheet[row, Columns.IndexOf(columnName)].Value.TextValue?.Trim(); }
        }

        public DateTime? DateValue(int row, string columnName)
        {
            DateTime d = DateTime.MinValue;
            // Parses with the current culture's formats; blank or unparseable text gives null.
            if (DateTime.TryParse(this[row, columnName], out d))
                return d;
            else
                return null;
        }

        /// <summary>
        /// A blank or unreadable cell gives defaultValue. The same applies to IntegerValue.
        /// </summary>
        public decimal DecimalValue(int row, string columnName, decimal defaultValue = 0)
        {
            decimal d = defaultValue;
            if (!decimal.TryParse(this[row, columnName], out d)) d = defaultValue;
            return d;
        }

        public int IntegerValue(int row, string columnName, int defaultValue = 0)
        {
            int d = defaultValue;
            if (!int.TryParse(this[row, columnName], out d)) d = defaultValue;
            return d;
        }

        public bool BooleanValue(int row, string columnName)
        {
            var s = this[row, columnName]?.ToLower();
            // The match ignores case: "Y", "x" or "TRUE" give true, while "yes", "1" or a blank
            // cell give false.
            return s == "y" || s == "x" || s == "true";
        }

        /// <summary>
        /// Walks the first Columns.Count header cells. Whenever a header differs from the expected
        /// name at that position, the matching defined column is moved into that position. For
        /// example, expected [A,B,C] against a sheet with [B,A,C] becomes [B,A,C] and returns true,
        /// while any header that is not among the defined columns returns false.
        /// </summary>
        public bool IsColumnsMatched()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                var h = Sheet[0, i].Value?.TextValue;

                // An empty header cell gives a null h, which matches no column.
                if ((h?.ToLower() ?? "") != (Columns[i].ToLower() ?? ""))
                {
                    // Like the position comparison above, this lookup ignores case.
                    var known = Columns.FirstOrDefault(c => c.ToLower() == h?.ToLower());
                    if (known == null)
                        return false;
                    else
                    {
                        // sheet in right order but different column order
                        Columns.Remove(known);
                        Columns.Insert(i, known);
                    }
                }
            }

            return true;
        }
    }
}
