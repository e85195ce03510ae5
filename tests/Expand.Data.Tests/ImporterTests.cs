/*
 * Writes import files to a temp folder, as xlsx workbooks through ClosedXML or as zips of CSV
 * text. It feeds them to the invoice, DPT and base commission importers and checks what they save
 * and report. The importers answer only through ProgressUpdate and ExceptionOccurred, and each
 * test collects both into lists. The log objects carried by the progress events are most of what
 * is asserted. LoadFiles always comes first: it validates the file and reports the line count.
 * ProcessImport or ProcessProducts follows. Saved data is read back through fresh sessions from
 * the TestDb.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Data.Importer;
using Expand.Data.Objects;
using Xunit;

namespace Expand.Data.Tests
{
    // The importers are built and run on the test thread, so the SynchronizationContext they capture
    // is the current one and progress reaches the handlers before each call returns.
    public class ImporterTests
    {
        /// <summary>
        /// The full header row of an invoice sheet. A sheet whose header row holds a name outside
        /// this set, or an empty header, fails to load.
        /// </summary>
        static readonly string[] InvoiceHeaders =
        {
            "Super Distributor Code", "Distributor Code", "Pay Point Code", "Pay Point Name", "Premise Code", "Premise Name",
            "Service Identifier", "Invoice Number", "Order Number", "Order Line Number", "Period", "Submission Date", "Provision Date", "Billing Account", "Customer Name",
            "Product Category", "Product Desc", "Part Number", "Network", "Price", "Sale Price", "Commission Type", "Plan Element", "Sales Type", "Submission / Completion %", "Quantity",
            "Base REM / MMC", "Sales Incentive Multiplier / Product Factor", "Bundle Uplift / Bonus",
            "Commission Payable", "Commission GST", "Commission Payable incl. GST", "Comments", "Contract Term",
            "Days Remaining in Prior Contact as of Provisioning Date", "Compensation Week",
            "Bundle Services Added", "Shaped", "Hardware Supplied Flag", "Serial Number/IMEI",
            "Subscription Category", "Posting Date", "Access Type", "Product Family Code", "Product Family Desc", "Customer Business Unit"
        };

        /// <summary>
        /// Seven named columns plus ATTRIBUTE1 to ATTRIBUTE15, 22 in all, shared by every CSV in
        /// the commission zip.
        /// </summary>
        static readonly string[] CommissionHeaders = new[] { "LOOKUP_CODE", "MEANING", "DESCRIPTION", "TAG", "ENABLED_FLAG", "START_DATE_ACTIVE", "END_DATE_ACTIVE" }
            .Concat(Enumerable.Range(1, 15).Select(n => "ATTRIBUTE" + n)).ToArray();

        /// <summary>
        /// The Guid gives every call its own file name, so files never collide between tests.
        /// </summary>
        static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), "expand-tests", Guid.NewGuid() + extension);

        // A row of cells by header name ("Header=value"); headers not named stay empty.
        static string[] Row(string[] headers, params string[] cells)
        {
            var row = new string[headers.Length];
            foreach (var cell in cells)
            {
                // Split at the first '=' only, so a value may itself contain '='. A header missing
                // from the array gives index -1 and makes the write throw.
                var parts = cell.Split('=', 2);
                row[Array.IndexOf(headers, parts[0])] = parts[1];
            }
            return row;
        }

        // One sheet per array of rows (first row = headers), all cells written as text.
        static string Workbook(params string[][][] sheets)
        {
            var path = TempFile(".xlsx");
            using (var book = new XLWorkbook())
            {
                foreach (var rows in sheets)
                {
                    // Sheets are named S0, S1 and so on, in the order the arrays are given.
                    var sheet = book.AddWorksheet("S" + book.Worksheets.Count);
                    // ClosedXML rows and columns are 1-based, hence r + 1 and c + 1. Null cells
                    // are never written, so they stay truly empty.
                    for (int r = 0; r < rows.Length; r++)
                        for (int c = 0; c < rows[r].Length; c++)
                            if (rows[r][c] != null)
                                sheet.Cell(r + 1, c + 1).SetValue(rows[r][c]);
                }
                book.SaveAs(path);
            }
            return path;
        }

        static string[] InvoiceLine(string[] headers, string invoice, int line, params string[] cells)
        {
            // The caller's cells come after these defaults, and Row writes them in order, so a
            // caller's cell replaces a default. For example, "Commission Payable=110" overrides
            // 10. A null invoice gives "Invoice Number=", an empty value.
            return Row(headers, new[] { "Invoice Number=" + invoice, "Period=2024-03", "Posting Date=2024-03-15", "Product Desc=Plan " + line,
                "Customer Name=Cust " + line, "Bundle Uplift / Bonus=0", "Compensation Week=12", "Commission Payable=10", "Commission Payable incl. GST=11" }.Concat(cells).ToArray());
        }

        /// <summary>
        /// Each call makes a new importer with fresh lists, so the error and event counts belong to
        /// one importer only.
        /// </summary>
        static (ExpandTelstraInvoiceImporter importer, List<ProgressUpdateEventArgs> events, List<string> errors) Invoice(ExpandSession session)
        {
            var importer = new ExpandTelstraInvoiceImporter(session);
            var events = new List<ProgressUpdateEventArgs>();
            var errors = new List<string>();
            importer.ProgressUpdate += (s, e) => events.Add(e);
            importer.ExceptionOccurred += (s, e) => errors.Add(e.Message);
            return (importer, events, errors);
        }

        /// <summary>
        /// Counts in a new session, so only committed rows are seen.
        /// </summary>
        static int Count<T>(TestDb db)
        {
            using (var session = db.Db.GetSession())
                return new XPCollection<T>(session).Count;
        }

        [Fact]
        public void InvoiceImportSavesOneInvoiceAndAPaymentPerRowAndUpdatesThemOnReimport()
        {
            using var db = new TestDb();
            // Two known headers swapped: the importer follows the sheet's order.
            var headers = (string[])InvoiceHeaders.Clone();
            (headers[0], headers[1]) = (headers[1], headers[0]);
            // Three data rows of one invoice. The first overrides both commission amounts to 110
            // and sets the distributor codes.
            var path = Workbook(new[]
            {
                headers,
                InvoiceLine(headers, "INV1", 1, "Commission Payable=110", "Commission Payable incl. GST=110", "Super Distributor Code=SD", "Distributor Code=D1"),
                // A blank bonus and an unreadable week are read as 0, as the other number cells are.
                InvoiceLine(headers, "INV1", 2, "Bundle Uplift / Bonus= "),
                InvoiceLine(headers, "INV1", 3, "Compensation Week=n/a"),
            });

            // Three passes over the same file. The checks-only pass must save nothing and mark no
            // log Imported. The two real imports must leave one invoice and three payments, so the
            // second updates instead of adding.
            foreach (var checksOnly in new[] { true, false, false })
            {
                using var session = db.Db.GetSession();
                var (importer, events, errors) = Invoice(session);
                Assert.True(importer.LoadFiles(path));
                // LoadFiles reports the number of data rows under the header in its last progress
                // message.
                Assert.Equal("Files Loaded, 3 invoice lines to process", events.Last().Message);
                // Cleared so that only the events of ProcessImport are checked below.
                events.Clear();
                importer.ProcessImport(checksOnly);
                Assert.Empty(errors);
                // Each progress event of ProcessImport must carry one invoice log, numbered by
                // data row from 1.
                var logs = events.Select(e => (ImportLogTelstraInvoice)e.Log).ToList();
                Assert.Equal(new[] { 1, 2, 3 }, logs.Select(l => l.Line));
                Assert.All(logs, l => Assert.Null(l.ErrorDescription));
                Assert.All(logs, l => Assert.Equal(!checksOnly, l.Imported));
                // Counted through another session, so ProcessImport must have committed the
                // payments itself.
                Assert.Equal(checksOnly ? 0 : 3, Count<SupplierCommissionPayment>(db));
            }

            using (var session = db.Db.GetSession())
            {
                var invoice = Assert.Single(new XPCollection<SupplierCommissionInvoice>(session));
                // The invoice takes the first row's Invoice Number, Period and Posting Date.
                Assert.Equal(("INV1", "2024-03", new DateTime(2024, 3, 15)), (invoice.ReferenceNumber, invoice.Period, invoice.ReceivedDate));
                var payments = invoice.Payments.OrderBy(p => p.LineNumber).ToList();
                // SD and D1 landed under the right fields even though their columns were swapped
                // in the sheet.
                Assert.Equal(("SD", "D1", "Plan 1", "Cust 1", 12), (payments[0].SuperDistributorCode, payments[0].DistributorCode, payments[0].ProductDesc, payments[0].CustomerName, payments[0].CompensationWeek));
                // The first row gives 110 incl. GST and expects 100; the others give 11 and expect
                // 10. Both fit the incl. GST amount divided by 1.1, not Commission Payable.
                Assert.Equal(new[] { 100m, 10m, 10m }, payments.Select(p => p.AmountExGST));
            }
        }

        [Fact]
        public void InvoiceImportErrors()
        {
            using var db = new TestDb();
            using var session = db.Db.GetSession();

            // An unknown or empty header fails the load.
            var headers = (string[])InvoiceHeaders.Clone();
            var (importer, events, errors) = Invoice(session);
            // The Premise Name header is replaced first by an unknown name, then by null, which
            // Workbook leaves as an empty cell.
            foreach (var header in new[] { "Unknown", null })
            {
                headers[5] = header;
                (importer, events, errors) = Invoice(session);
                Assert.False(importer.LoadFiles(Workbook(new[] { headers, InvoiceLine(headers, "INV1", 1) })));
                // A failed load raises exactly one error, and FilesLoaded stays false.
                Assert.Contains("Invalid column headers", Assert.Single(errors));
                Assert.False(importer.FilesLoaded);
            }

            // A row with no invoice number is logged and skipped; a second invoice number stops the import.
            string[] Line(string invoice, int line) => InvoiceLine(InvoiceHeaders, invoice, line);
            (importer, events, errors) = Invoice(session);
            // Row 2 has an empty invoice number, row 3 a second invoice, and row 4 returns to
            // INV1.
            Assert.True(importer.LoadFiles(Workbook(new[] { InvoiceHeaders, Line("INV1", 1), Line(null, 2), Line("INV2", 3), Line("INV1", 4) })));
            // Blank cells give the caller's default.
            Assert.Equal((5m, 7), (importer.Inv.DecimalValue(1, "Price", 5m), importer.Inv.IntegerValue(1, "Contract Term", 7)));
            events.Clear();
            importer.ProcessImport();
            var logs = events.Select(e => (ImportLogTelstraInvoice)e.Log).ToList();
            // Processing stops at the first different invoice number, so row 4 never gets a log
            // even though it is INV1 again.
            Assert.Equal(new[] { 1, 2, 3 }, logs.Select(l => l.Line));
            Assert.Equal(new[] { null, "No Invoice Number on this row", "Different Invoice Number encounter, cannot mix invoices at the moment" }, logs.Select(l => l.ErrorDescription));
            // Only the first row is imported; the skipped empty row and the stopping row both log
            // as not imported.
            Assert.Equal(new[] { true, false, false }, logs.Select(l => l.Imported));
        }

        [Fact]
        public void DptLoadReportsTheThirdSheetsLines()
        {
            using var db = new TestDb();
            using var session = db.Db.GetSession();
            var head = new[] { "Invoice", "Amount" };
            // The first sheet has three rows under its header and the third sheet has two. A count
            // of 2 shows that the lines come from the third sheet.
            var path = Workbook(new[] { head, head, head, head }, new[] { head }, new[] { head, new[] { "D1", "5" }, new[] { "D1", "6" } });
            var importer = new ExpandDPTImporter(session);
            var messages = new List<string>();
            importer.ProgressUpdate += (s, e) => messages.Add(e.Message);
            Assert.True(importer.LoadFiles(path));
            Assert.True(importer.FilesLoaded);
            // LoadFiles sends exactly two messages, the loading notice with the path and the line
            // count.
            Assert.Equal(new[] { "Loading invoice file " + path + "...", "Files Loaded, 2 invoice lines to process" }, messages);
        }

        static string Csv(params string[][] rows)
        {
            // Joins the shared header row and each row with CRLF, and the cells with bare commas,
            // unquoted. A value must not contain a comma, and null cells become empty fields.
            return string.Join("\r\n", new[] { CommissionHeaders }.Concat(rows).Select(r => string.Join(",", r)));
        }

        static string[] C(params string[] cells) => Row(CommissionHeaders, cells);

        /// <summary>
        /// Writes each name and text pair as a zip entry.
        /// </summary>
        static string Zip(Dictionary<string, string> files)
        {
            var path = TempFile(".zip");
            // Each StreamWriter is disposed before the next entry is created, as ZipArchive in
            // Create mode allows only one open entry at a time.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var file in files)
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open()))
                        writer.Write(file.Value);
            return path;
        }

        [Fact]
        public void BaseCommissionImportMakesTheSuppliersProductsAndDescriptors()
        {
            using var db = new TestDb();
            // Start date 2020-01-01, after StartFrom, so rows carrying it are not cut by date.
            const string start = "START_DATE_ACTIVE=2020-01-01";
            var files = new Dictionary<string, string>
            {
                ["XXTLS_CXD_ATTRIBUTES.csv"] = Csv(
                    C("LOOKUP_CODE=X1", "DESCRIPTION=Fibre Group", "TAG=PC1", "ENABLED_FLAG=Y", start, "ATTRIBUTE6=80"),
                    C("LOOKUP_CODE=X9", "DESCRIPTION=Unused", "TAG=PC9", "ENABLED_FLAG=Y", start, "ATTRIBUTE6=70"),
                    // No percent counts as 100; a row with no start date adds no payment percent.
                    C("LOOKUP_CODE=X2", "DESCRIPTION=Other", "TAG=PC2", "ENABLED_FLAG=Y", start),
                    C("LOOKUP_CODE=X3", "DESCRIPTION=Other", "TAG=PC2", "ENABLED_FLAG=Y", "ATTRIBUTE6=50")),
                ["XXTLS_BASE_REM.csv"] = Csv(
                    C("LOOKUP_CODE=L1", "DESCRIPTION=A4B Plan Act 1.5% Tier x Band", "TAG=V1", start, "ATTRIBUTE1=50", "ATTRIBUTE2=Voice Plans", "ATTRIBUTE8=CC1"),
                    C("LOOKUP_CODE=L2", "DESCRIPTION=TID Standalone 20M 36M W", "TAG=T1", start, "ATTRIBUTE1=20", "ATTRIBUTE2=TID"),
                    C("LOOKUP_CODE=L3", "DESCRIPTION=Mobile Plan", "TAG=PPM1", start, "END_DATE_ACTIVE=2030-01-01", "ATTRIBUTE1=30", "ATTRIBUTE2=Post Paid Mobile", "ATTRIBUTE3=24", "ATTRIBUTE4=65", "ATTRIBUTE5=BYO", "ATTRIBUTE8=CCX"),
                    C("LOOKUP_CODE=L4", "DESCRIPTION=Data", "TAG=PC1", start, "ATTRIBUTE1=40", "ATTRIBUTE2=Complex Data", "ATTRIBUTE7=Base", "ATTRIBUTE8=CD1", "ATTRIBUTE9=Fibre 100", "ATTRIBUTE10=25"),
                    C("LOOKUP_CODE=L5", "DESCRIPTION=TV", "TAG=P1", start, "ATTRIBUTE2=PayTV"),
                    C("LOOKUP_CODE=L6", "DESCRIPTION=Old", "TAG=O1", "START_DATE_ACTIVE=2018-01-01", "END_DATE_ACTIVE=2018-06-01", "ATTRIBUTE2=TBB")),
                ["XXTLS_BASE_REM_VAS.csv"] = Csv(C("LOOKUP_CODE=VA1", "DESCRIPTION=Tracker", "TAG=VT1", start, "ATTRIBUTE1=5", "ATTRIBUTE2=Vas", "ATTRIBUTE14=NAVMAN")),
                ["XXTLS_REBATE_AMOUNT.csv"] = Csv(C("LOOKUP_CODE=RB1", "DESCRIPTION=Rebate", "TAG=RT1", start, "ATTRIBUTE1=15")),
                ["XXTLS_PPM_CASUAL.csv"] = Csv(C("LOOKUP_CODE=CS1", "DESCRIPTION=Casual", "TAG=CT1", start, "ATTRIBUTE1=12", "ATTRIBUTE7=Casual Plan", "ATTRIBUTE14=PLAN1")),
                ["XXTLS_MRO_OFFSET_ARO.csv"] = Csv(
                    C("LOOKUP_CODE=MR1", "DESCRIPTION=MROCODE", "TAG=30", "ENABLED_FLAG=R", start, "ATTRIBUTE1=24", "ATTRIBUTE3=MRO", "ATTRIBUTE4=Handset MRO"),
                    // A new product is filled in whatever its flag.
                    C("LOOKUP_CODE=M1", "DESCRIPTION=ARO24", "TAG=45", "ENABLED_FLAG=A", start, "ATTRIBUTE1=24", "ATTRIBUTE3=ARO")),
            };
            // The supplier is created and committed first so that the importer meets existing
            // products to match against.
            int supplierId;
            using (var session = db.Db.GetSession())
            {
                var supplier = new Supplier(session);
                // An existing product of the supplier is updated by LookupCode, not added again.
                supplier.Products.Add(new VendorServiceProduct(session) { LookupCode = "L1", CommissionCode = "CC1", Title = "Old title" });
                // An existing C2F bonus product is not taken for the base product of its lookup code.
                supplier.Products.Add(new VendorServiceProduct(session) { LookupCode = "L4", CommissionCode = "CD1C2F", ProductCode = "PC1" });
                session.CommitChanges();
                supplierId = supplier.ID;
            }

            using (var session = db.Db.GetSession())
            {
                // Built where no context is current, as in a console program: it falls back to a plain context.
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                var importer = new ExpandTelstraBaseCommissionImporter(session.GetObjectByKey<Supplier>(supplierId)) { StartFrom = new DateTime(2019, 1, 1), AutoCommit = true };
                // Put back at once, so the rest of the test runs under the test thread's own
                // context.
                SynchronizationContext.SetSynchronizationContext(context);
                var events = new List<ProgressUpdateEventArgs>();
                var errors = new List<string>();
                importer.ProgressUpdate += (s, e) => events.Add(e);
                importer.ExceptionOccurred += (s, e) => errors.Add(e.Message);
                // Loads all six CSVs from the zip; ProcessProducts then works through them and
                // commits as it goes, since AutoCommit is set.
                Assert.True(importer.LoadFiles(Zip(files)));
                importer.ProcessProducts();
                Assert.Empty(errors);
                var logs = events.Select(e => e.Log).OfType<CommissionImportLog>().ToList();
                // One log per data row: 4 attribute rows, 6 base rem rows, one each for the VAS,
                // rebate and casual files, and 2 MRO/ARO rows.
                Assert.Equal(4 + 6 + 1 + 1 + 1 + 2, logs.Count);
                // L5 (PayTV) is the unsupported row, and L6, which ended 2018-06-01, falls before
                // StartFrom 2019-01-01.
                Assert.Equal(new[] { "Product Type Not Supported currently", "Before Start From Date" }, logs.Where(l => l.ErrorDescription != null).Select(l => l.ErrorDescription));
                // BaseRem row 1 is L1, which matched the existing product, so it is not flagged as
                // new.
                Assert.False(logs.Single(l => l.Line == 1 && l.FileName == "BaseRem").IsNewProduct);
            }

            using (var session = db.Db.GetSession())
            {
                // CC1 and CD1 come from ATTRIBUTE8. PPM1 comes from the TAG even though that row
                // gives ATTRIBUTE8=CCX. The VAS, rebate and casual codes come from TAG, and
                // MROCODE and ARO24 from DESCRIPTION.
                var products = session.GetObjectByKey<Supplier>(supplierId).Products.ToDictionary(p => p.CommissionCode);
                Assert.Equal(new[] { "ARO24", "CC1", "CD1", "CD1C2F", "CT1", "MROCODE", "PPM1", "RT1", "T1", "VT1" }, products.Keys.OrderBy(k => k));
                // Ten products in the whole table mean L1 and the C2F bonus were updated in place,
                // not added again.
                Assert.Equal(10, Count<VendorServiceProduct>(db));
                var voice = products["CC1"];
                // Data1 to Data4 are derived from the words of L1's DESCRIPTION, and ATTRIBUTE1
                // gives the commission, 50.
                Assert.Equal(("Activation", "Incremental", "Tier", "Band", 50m), (voice.Data1, voice.Data2, voice.Data3, voice.Data4, voice.TotalBaseVendorCommission));
                Assert.Equal(("TID Standalone", "20M", "36M", "Winback"), (products["T1"].Group, products["T1"].Data1, products["T1"].Data2, products["T1"].Data3));
                var mobile = products["PPM1"];
                // For post paid mobile, ATTRIBUTE5 gives the Group, ATTRIBUTE3 the Term and
                // ATTRIBUTE4 the MonthlyRetailRevenue.
                Assert.Equal((VendorServiceTypeEnum.PostPaidMobile, "BYO", 24, 65, true), (mobile.ServiceType, mobile.Group, mobile.Term, mobile.MonthlyRetailRevenue, mobile.IsObsolete));
                var data = products["CD1"];
                var bonus = products["CD1C2F"];
                // For L4, ATTRIBUTE9 gives the Title and ATTRIBUTE7 gives Data5. The Group is the
                // DESCRIPTION of the attribute row sharing its TAG PC1, and ATTRIBUTE10 (25) goes
                // to the bonus product.
                Assert.Equal(("Fibre 100", "Fibre Group", "Base", 40m, false), (data.Title, data.Group, data.Data5, data.TotalBaseVendorCommission, data.IsObsolete));
                Assert.Equal(("C2F Bonus", 25m, "L4"), (bonus.Data5, bonus.TotalBaseVendorCommission, bonus.LookupCode));
                // X1, whose TAG is PC1, gives ATTRIBUTE6 80, and the base and bonus products share
                // that one descriptor.
                Assert.Equal(80, data.Descriptor.PaymentWholePercent());
                Assert.Same(data.Descriptor, bonus.Descriptor);
                Assert.False(data.Descriptor.IsObsolete);
                // PC9, whose tag no product row uses, ends up with an obsolete descriptor.
                Assert.True(session.FindObject<VendorServiceProductDescriptor>(new BinaryOperator("ProductCode", "PC9")).IsObsolete);
                Assert.Equal(100, session.FindObject<VendorServiceProductDescriptor>(new BinaryOperator("ProductCode", "PC2")).PaymentWholePercent());
                Assert.Equal(("NAVMAN", 5m), (products["VT1"].Group, products["VT1"].TotalBaseVendorCommission));
                Assert.Equal(("Casual Plan", "PLAN1", 12m), (products["CT1"].Title, products["CT1"].Group, products["CT1"].TotalBaseVendorCommission));
                // In the MRO/ARO sheet the TAG holds the commission, 30 and 45, and ATTRIBUTE4 the
                // title where it is given.
                Assert.Equal(("Handset MRO", true, 30m), (products["MROCODE"].Title, products["MROCODE"].IsMro, products["MROCODE"].TotalBaseVendorCommission));
                var aro = products["ARO24"];
                Assert.Equal(("ARO 24", "ARO", "ARO", true, 45m), (aro.Title, aro.Group, aro.Data5, aro.IsAro, aro.TotalBaseVendorCommission));
                Assert.Equal(15m, products["RT1"].TotalBaseVendorCommission);
            }

            // With AutoCommit off, new VAS and Rebate products still join the supplier, and a repeated lookup code updates them.
            files["XXTLS_BASE_REM_VAS.csv"] = Csv(C("LOOKUP_CODE=VA2", "TAG=VT2", start, "ATTRIBUTE1=6"), C("LOOKUP_CODE=VA2", "TAG=VT2", start, "ATTRIBUTE1=7"));
            // Each code appears twice with a different ATTRIBUTE1, to show which row wins.
            files["XXTLS_REBATE_AMOUNT.csv"] = Csv(C("LOOKUP_CODE=RB2", "TAG=RT2", start, "ATTRIBUTE1=8"), C("LOOKUP_CODE=RB2", "TAG=RT2", start, "ATTRIBUTE1=9"));
            using (var session = db.Db.GetSession())
            {
                // Only the VAS and rebate sheets are processed in this round.
                var importer = new ExpandTelstraBaseCommissionImporter(session.GetObjectByKey<Supplier>(supplierId)) { ProcessBaseRemSheet = false, ProcessCasualSheet = false, ProcessMroAroSheet = false };
                Assert.True(importer.LoadFiles(Zip(files)));
                importer.ProcessProducts();
            }
            // The later row of each repeated code wins: 7 and 9, not 6 and 8.
            using (var session = db.Db.GetSession())
                Assert.Equal(new[] { 7m, 9m }, session.GetObjectByKey<Supplier>(supplierId).Products.Where(p => p.LookupCode is "VA2" or "RB2").Select(p => p.TotalBaseVendorCommission).OrderBy(c => c));
            // Two products more than the ten before, one each for VA2 and RB2.
            Assert.Equal(12, Count<VendorServiceProduct>(db));

            // A zip missing one of the six files fails the load.
            files.Remove("XXTLS_PPM_CASUAL.csv");
            using (var session = db.Db.GetSession())
            {
                var importer = new ExpandTelstraBaseCommissionImporter(session.GetObjectByKey<Supplier>(supplierId));
                var errors = new List<string>();
                importer.ExceptionOccurred += (s, e) => errors.Add(e.Message);
                // The zip now holds five files, so LoadFiles returns false after one error.
                Assert.False(importer.LoadFiles(Zip(files)));
                Assert.Single(errors);
                Assert.False(importer.FilesLoaded);
            }
        }
    }
}
