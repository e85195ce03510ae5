// Stand-in for the DevExpress Spreadsheet library (outside code not served here): a workbook of cell text read from .xlsx (ClosedXML) and CSV.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using DevExpress.XtraSpreadsheet.Import;

namespace DevExpress.XtraSpreadsheet.Import
{
    public enum CsvValueTypeDetectMode
    {
        Simple
    }
}

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat
    {
        Csv
    }

    public class Workbook : IDisposable
    {
        public List<Worksheet> Sheets { get; } = new List<Worksheet> { new Worksheet() };
        public WorkbookOptions Options { get; } = new WorkbookOptions();

        public bool LoadDocument(string fileName)
        {
            if (Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                using (var stream = File.OpenRead(fileName))
                    return LoadDocument(stream, DocumentFormat.Csv);
            }
            Sheets.Clear();
            using (var book = new XLWorkbook(fileName))
            {
                foreach (var ws in book.Worksheets)
                {
                    var sheet = new Worksheet();
                    // GetString gives the plain value (no number format applied) in the current culture.
                    foreach (var cell in ws.CellsUsed())
                        sheet.Set(cell.Address.RowNumber - 1, cell.Address.ColumnNumber - 1, cell.GetString());
                    Sheets.Add(sheet);
                }
            }
            return true;
        }

        public bool LoadDocument(Stream stream, DocumentFormat format)
        {
            string text = new StreamReader(stream).ReadToEnd();
            var sheet = new Worksheet();
            var field = new StringBuilder();
            int row = 0, column = 0;
            bool quoted = false;
            // A final '\n' past the end flushes the last field.
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',' || c == '\r' || c == '\n')
                {
                    sheet.Set(row, column, field.ToString());
                    field.Clear();
                    if (c == ',')
                        column++;
                    else
                    {
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        row++;
                        column = 0;
                    }
                }
                else
                    field.Append(c);
            }
            Sheets.Clear();
            Sheets.Add(sheet);
            return true;
        }

        public void Dispose()
        {
            Sheets.Clear();
        }
    }

    public class WorkbookOptions
    {
        public ImportOptions Import { get; } = new ImportOptions();
    }

    public class ImportOptions
    {
        public CsvImportOptions Csv { get; } = new CsvImportOptions();
    }

    public class CsvImportOptions
    {
        /// <summary>
        /// Stored but never read: LoadDocument keeps every CSV field as text, whereas DevExpress
        /// uses this mode to decide whether a field becomes a number, date or text value.
        /// </summary>
        public CsvValueTypeDetectMode ValueTypeDetectMode { get; set; }
    }

    public class Worksheet
    {
        // Non-empty cell texts by zero-based (row, column).
        readonly Dictionary<(int, int), string> cells = new Dictionary<(int, int), string>();

        internal void Set(int row, int column, string text)
        {
            if (text.Length > 0)
                cells[(row, column)] = text;
        }

        public Cell this[int row, int column]
        {
            get { return new Cell(cells.TryGetValue((row, column), out var text) ? text : null); }
        }

        public CellRange GetUsedRange()
        {
            return new CellRange(cells.Count == 0 ? 0 : cells.Keys.Max(k => k.Item1) + 1);
        }
    }

    public class Cell
    {
        internal Cell(string text)
        {
            Value = new CellValue(text);
        }

        public CellValue Value { get; }
    }

    public class CellValue
    {
        internal CellValue(string text)
        {
            TextValue = text;
        }

        /// <summary>
        /// In this stub every non-empty cell gives its loaded text here, numbers and dates
        /// included, and an empty cell gives null; DevExpress gives text only for cells whose value
        /// is text.
        /// </summary>
        public string TextValue { get; }
    }

    public class CellRange
    {
        internal CellRange(int rowCount)
        {
            RowCount = rowCount;
        }

        public int RowCount { get; }
    }
}
