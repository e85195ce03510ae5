/*
 * Reads a commission invoice workbook row by row and turns each row into a
 * SupplierCommissionPayment attached to one SupplierCommissionInvoice, saving through an
 * ExpandSession. LoadFiles must run first: it loads the workbook into the ImportFile, resets the
 * cached row count and reorders the expected columns to the sheet's header order. ProcessImport,
 * or ProcessImportAsync on a pool thread, then walks the data rows and closes the workbook when it
 * ends. Progress messages and one ImportLogTelstraInvoice per row go out through ProgressUpdate,
 * on the SynchronizationContext captured at construction. Caught failures are reported through
 * ExceptionOccurred, and the method returns without rethrowing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Spreadsheet;
using Expand.Data.Objects;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using Microsoft.VisualBasic;
using System.ComponentModel;
using System.Threading;

namespace Expand.Data.Importer
{
    public class ExpandTelstraInvoiceImporter : INotifyPropertyChanged
    {
        ExpandSession Session;
        /// <summary>
        /// Invoice number of the first non-empty row this instance has processed. It is only
        /// assigned while empty, so a later run on the same instance is checked against that same
        /// number.
        /// </summary>
        string fInvoiceNumberImported;
        /// <summary>
        /// Checked at the start of each row. ProcessImport does not clear it, so it stays true for
        /// the next run until set back to false.
        /// </summary>
        bool fCancelImport;
        /// <summary>
        /// Row currently being processed, sent with every progress update; LoadFiles sets it back
        /// to 0.
        /// </summary>
        int CurrentProgress;
        bool fFilesLoaded;
        /// <summary>
        /// Context of the thread that created the importer. When it is null, progress events are
        /// raised directly on whichever thread calls UpdateProgress.
        /// </summary>
        SynchronizationContext syncContext;
        public string InvoiceNumberImported { get { return fInvoiceNumberImported; } }


        /// <summary>
        /// Holds the workbook and the expected column list. Lookups by column name go through the
        /// list's order, so that order must match the sheet.
        /// </summary>
        public ImportFile Inv = new ImportFile();

        #region SuperColumns
        /// <summary>
        /// Header texts the sheet must contain. Their order in DefineColumns is only a starting
        /// order, because IsColumnsMatched moves each one to the position it has in the sheet.
        /// </summary>
        string cSuperDistributorCode = "Super Distributor Code";
        string cDistributorCode = "Distributor Code";
        string cPayPointCode = "Pay Point Code";
        string cPayPointName = "Pay Point Name";
        string cPremiseCode = "Premise Code";
        string cPremiseName = "Premise Name";

        string cServiceIdentifier = "Service Identifier";
        string cInvoiceNumber = "Invoice Number";
        string cOrderNumber = "Order Number";
        string cOrderLineNumber = "Order Line Number";
        string cPeriod = "Period";
        string cSubmissionDate = "Submission Date";
        string cProvisionDate = "Provision Date";
        string cBillingAccount = "Billing Account";
        string cCustomerName = "Customer Name";

        string cProductCategory = "Product Category";
        string cProductDesc = "Product Desc";
        string cPartNumber = "Part Number";
        string cNetwork = "Network";
        string cPrice = "Price";
        string cSalePrice = "Sale Price";
        string cCommissionType = "Commission Type";
        string cPlanElement = "Plan Element";
        string cSalesType = "Sales Type";
        string cSubmissionCompletion = "Submission / Completion %";
        string cQuantity = "Quantity";
        string cBaseREMMMC = "Base REM / MMC";
        string cSalesIncentiveMultiplierProductFactor = "Sales Incentive Multiplier / Product Factor";
        string cBundleUpliftBonus = "Bundle Uplift / Bonus";

        string cCommissionPayable = "Commission Payable";
        string cCommissionGST = "Commission GST";
        string cCommissionPayableinclGST = "Commission Payable incl. GST";
        string cComments = "Comments";
        string cContractTerm = "Contract Term";

        string cDaysRemaininginPriorContactasofProvisioningDate = "Days Remaining in Prior Contact as of Provisioning Date";
        string cCompensationWeek = "Compensation Week";

        string cBundleServicesAdded = "Bundle Services Added";
        string cShaped = "Shaped";
        string cHardwareSuppliedFlag = "Hardware Supplied Flag";
        string cSerialNumberIMEI = "Serial Number/IMEI";

        string cSubscriptionCategory = "Subscription Category";
        string cPostingDate = "Posting Date";
        string cAccessType = "Access Type";
        string cProductFamilyCode = "Product Family Code";
        string cProductFamilyDesc = "Product Family Desc";
        string cCustomerBusinessUnit = "Customer Business Unit";
        #endregion

        public ExpandTelstraInvoiceImporter(ExpandSession Session)
        {
            this.Session = Session;
            // Captured here so that later progress updates, and the per-row logs, reach the thread
            // that created the importer.
            syncContext = SynchronizationContext.Current;

            Inv.DefineColumns(
                        cSuperDistributorCode, cDistributorCode, cPayPointCode, cPayPointName, cPremiseCode, cPremiseName,
                        cServiceIdentifier, cInvoiceNumber, cOrderNumber, cOrderLineNumber, cPeriod, cSubmissionDate, cProvisionDate, cBillingAccount, cCustomerName,
                        cProductCategory, cProductDesc, cPartNumber, cNetwork, cPrice, cSalePrice, cCommissionType, cPlanElement, cSalesType, cSubmissionCompletion, cQuantity,
                        cBaseREMMMC, cSalesIncentiveMultiplierProductFactor, cBundleUpliftBonus,
                        cCommissionPayable, cCommissionGST, cCommissionPayableinclGST, cComments, cContractTerm,
                        cDaysRemaininginPriorContactasofProvisioningDate, cCompensationWeek,
                        cBundleServicesAdded, cShaped, cHardwareSuppliedFlag, cSerialNumberIMEI,
                        cSubscriptionCategory, cPostingDate, cAccessType, cProductFamilyCode, cProductFamilyDesc, cCustomerBusinessUnit
                        );
        }

        /// <summary>
        /// On a load failure, or a header that is not among the defined columns, this raises
        /// ExceptionOccurred and returns false, leaving FilesLoaded unchanged.
        /// </summary>
        public bool LoadFiles(string invFilePath)
        {
            try
            {
                UpdateProgress($"Loading invoice file {invFilePath }...");
                // This loads directly into Book, not through ImportFile.LoadDocument, so the
                // cached row count (read by UpdateProgress before the load) is reset here.
                Inv.Book.LoadDocument(invFilePath);
                Inv.ResetRowCount();

                UpdateProgress($"Matching columns for Invoice");
                // Besides checking the headers, this reorders Inv.Columns, and every by-name cell
                // read depends on that order.
                if (!Inv.IsColumnsMatched()) throw new Exception($"Invalid column headers for Invoice");

            }
            catch (Exception ex)
            {
                ExceptionOccurred?.Invoke(this, new ExpandImportExceptionEventArgs(ex, $"Cannot load Commission Workbook located at {invFilePath}, {ex.Message}"));
                return false;
            }

            fFilesLoaded = true;
            OnChanged(nameof(FilesLoaded));
            // Reset so the summary message reports no rows processed yet for the newly loaded
            // file.
            CurrentProgress = 0;
            UpdateProgress($"Files Loaded, {Inv.RowCount} invoice lines to process");
            return true;
        }

        public event ImportExceptionEventHandler ExceptionOccurred;

        void OnChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public bool CancelImport
        {
            get { return fCancelImport; }
            // PropertyChanged is raised only when the value actually changes.
            set
            {
                if (fCancelImport == value) return;
                fCancelImport = value;
                OnChanged(nameof(CancelImport));
            }
        }


        /// <summary>
        /// Runs the whole import on a thread-pool thread; progress events are still posted back to
        /// the captured context.
        /// </summary>
        public async Task ProcessImportAsync(bool PerformChecksOnly = false)
        {
            await Task.Run(() => ProcessImport(PerformChecksOnly));
        }

        /// <summary>
        /// Row 0 holds the headers, so data rows run from 1 to RowCount.
        /// </summary>
        public void ProcessImport(bool PerformChecksOnly = false)
        {
            string InvoiceNumber = null;
            ImportLogTelstraInvoice log;
            SupplierCommissionInvoice invoice = null;

            // Turned off for the duration of the run, because the import can run off the UI
            // thread. The finally block restores it whatever way the run ends.
            CurrencyDataController.DisableThreadingProblemsDetection = true;
            try
            {
                for (int i = 1; i <= Inv.RowCount; i++)
                {
                    // Returning here skips the commit after the loop, so only the batches
                    // committed at multiples of 50 rows have been saved by this method.
                    if (CancelImport)
                    {
                        UpdateProgress("Import Cancelled");
                        return;
                    }

                    CurrentProgress = i;
                    // A new log is created for each row and handed to subscribers in this update
                    // before its fields are filled. Subscribers see the later values through the
                    // log's PropertyChanged.
                    log = new ImportLogTelstraInvoice(syncContext);
                    UpdateProgress($"{(PerformChecksOnly ? "Checking" : "Processing")} invoice line {CurrentProgress} of {Inv.RowCount} invoice items", log);

                    InvoiceNumber = Inv[i, cInvoiceNumber];
                    log.Line = i;
                    // A row without an invoice number is logged as an error and skipped, but it
                    // still counts towards progress.
                    if (string.IsNullOrEmpty(InvoiceNumber)) { log.ErrorDescription = "No Invoice Number on this row"; continue; }
                    if (string.IsNullOrEmpty(fInvoiceNumberImported)) fInvoiceNumberImported = InvoiceNumber;
                    // The first row with a different invoice number ends the whole run rather than
                    // being skipped. The finally block still closes the workbook.
                    if ((fInvoiceNumberImported ?? "") != (InvoiceNumber ?? "")) { log.ErrorDescription = "Different Invoice Number encounter, cannot mix invoices at the moment"; return; }
                    // In check-only mode, rows are only validated for their invoice numbers; no
                    // objects are created or saved.
                    if (!PerformChecksOnly)
                    {
                        // Looks for an existing payment whose UniqueID contains the part built
                        // from the invoice number and row index. If one is found, it is
                        // overwritten in place; otherwise a new payment is created and the log
                        // marks the row as new.
                        var UniqueID = SupplierCommissionPayment.GetUniqueIDInvoicePart(InvoiceNumber, i);
                        SupplierCommissionPayment p = Session.FindObject<SupplierCommissionPayment>(new FunctionOperator(FunctionOperatorType.Contains, SupplierCommissionPayment.Fields.UniqueID, new OperandValue(UniqueID)));
                        if (p is null)
                        {
                            log.IsNewItem = true;
                            p = new SupplierCommissionPayment(Session);
                        }

                        // The invoice is resolved once per run, from the first imported row. That
                        // row supplies its Period and ReceivedDate, and later rows do not change
                        // them.
                        if (invoice is null)
                        {
                            invoice = Session.FindObject<SupplierCommissionInvoice>(SupplierCommissionInvoice.Fields.ReferenceNumber == InvoiceNumber);
                            if (invoice is null) invoice = new SupplierCommissionInvoice(Session);
                            invoice.ReferenceNumber = InvoiceNumber;
                            DateTime? postingDate = Inv.DateValue(i, cPostingDate);
                            // A blank or unparseable posting date falls back to the current local
                            // time.
                            if (postingDate == null) postingDate = DateTime.Now;
                            invoice.Period = Inv[i, cPeriod];
                            invoice.ReceivedDate = postingDate.Value;
                        }

                        // Runs for every row, including rows where an existing payment was found
                        // again.
                        invoice.Payments.Add(p);

                        p.LineNumber = i;
                        p.SuperDistributorCode = Inv[i, cSuperDistributorCode];
                        p.DistributorCode = Inv[i, cDistributorCode];
                        p.PayPointCode = Inv[i, cPayPointCode];
                        p.PayPointName = Inv[i, cPayPointName];
                        p.PremiseCode = Inv[i, cPremiseCode];
                        p.PremiseName = Inv[i, cPremiseName];
                        p.ServiceIdentifier = Inv[i, cServiceIdentifier];
                        p.OrderNumber = Inv[i, cOrderNumber];
                        p.OrderLineNumber = Inv[i, cOrderLineNumber];
                        p.Period = Inv[i, cPeriod];
                        p.SubmissionDate = Inv.DateValue(i, cSubmissionDate);
                        p.ProvisionDate = Inv.DateValue(i, cProvisionDate);
                        p.CustomerName = Inv[i, cCustomerName];
                        p.BillingAccount = Inv[i, cBillingAccount];
                        p.ProductCategory = Inv[i, cProductCategory];
                        p.ProductDesc = Inv[i, cProductDesc];
                        p.PartNumber = Inv[i, cPartNumber];
                        p.Network = Inv[i, cNetwork];
                        p.Price = Inv.DecimalValue(i, cPrice);
                        p.SalePrice = Inv.DecimalValue(i, cSalePrice);
                        p.CommissionType = Inv[i, cCommissionType];
                        p.PlanElement = Inv[i, cPlanElement];
                        p.SalesType = Inv[i, cSalesType];
                        p.SubmissionCompletionPercent = Inv[i, cSubmissionCompletion];
                        p.Quantity = Inv.DecimalValue(i, cQuantity);
                        p.BaseREM = Inv.DecimalValue(i, cBaseREMMMC);
                        p.Multiplier = Inv.DecimalValue(i, cSalesIncentiveMultiplierProductFactor);
                        p.BundleBonus = Inv.DecimalValue(i, cBundleUpliftBonus);
                        p.CommissionPayable = Inv.DecimalValue(i, cCommissionPayable);
                        p.CommissionGST = Inv.DecimalValue(i, cCommissionGST);
                        p.CommissionPayableIncGST = Inv.DecimalValue(i, cCommissionPayableinclGST);
                        p.VendorComments = Inv[i, cComments];
                        p.ContractTerm = Inv.IntegerValue(i, cContractTerm);
                        p.DaysRemainingInPriorContractOfProvisioningDate = Inv.IntegerValue(i, cDaysRemaininginPriorContactasofProvisioningDate);
                        p.CompensationWeek = Inv.IntegerValue(i, cCompensationWeek);
                        p.BundleServicesAdded = Inv[i, cBundleServicesAdded];
                        p.Shaped = Inv[i, cShaped];
                        p.HardwareSuppliedFlag = Inv.BooleanValue(i, cHardwareSuppliedFlag);
                        p.SerialNumber = Inv[i, cSerialNumberIMEI];
                        p.SubscriptionCategory = Inv[i, cSubscriptionCategory];
                        p.AccessType = Inv[i, cAccessType];
                        p.ProductFamilyCode = Inv[i, cProductFamilyCode];
                        p.ProductFamilyDescription = Inv[i, cProductFamilyDesc];
                        p.CustomerBusinessUnit = Inv[i, cCustomerBusinessUnit];

                        log.Product = p.ProductDesc;
                        log.Customer = p.CustomerName;
                        // When the two commission columns are equal, the ex-GST amount is derived
                        // from the GST-inclusive figure times p.TaxRate, rounded to cents with
                        // halves away from zero (for example 12.345 becomes 12.35). Otherwise,
                        // CommissionPayable is used as it stands.
                        if (p.CommissionPayable == p.CommissionPayableIncGST)
                            p.AmountExGST = Math.Round(p.CommissionPayableIncGST * p.TaxRate, 2, MidpointRounding.AwayFromZero);
                        else
                            p.AmountExGST = p.CommissionPayable;

                        p.UpdateDetails();

                        log.Imported = true;
                        // Changes are committed every 50 rows and once after the loop.
                        if (i % 50 == 0) Session.CommitChanges();
                    }
                }
                // Commits any rows left since the last multiple of 50; for example, with 120 rows
                // this commits rows 101 to 120.
                if (!PerformChecksOnly) Session.CommitChanges();
            }
            catch (Exception ex)
            {
                // Any exception during the row loop, including one from a commit, ends the run and
                // is reported here instead of propagating.
                ExceptionOccurred?.Invoke(this, new ExpandImportExceptionEventArgs(ex, "Couldn't import"));
            }

            finally
            {
                CurrencyDataController.DisableThreadingProblemsDetection = false;
                // The workbook is disposed after every run, whether it completes, is cancelled or
                // fails, so FilesLoaded turns false and LoadFiles must be called again before
                // another import.
                Inv.CloseBook();
                fFilesLoaded = false;
            }
        }

        public bool FilesLoaded { get { return fFilesLoaded; } }

        /// <summary>
        /// Posts the update asynchronously when called off the captured context's thread; otherwise
        /// it raises the event immediately. Reading Inv.RowCount here can compute and cache the
        /// count from whatever sheet is loaded at that moment.
        /// </summary>
        void UpdateProgress(string message, ImportLogTelstraInvoice newlog = null)
        {
            var data = new ProgressUpdateEventArgs(Inv?.RowCount ?? 0, CurrentProgress, message) { Log = newlog };
            if (syncContext != null && syncContext != SynchronizationContext.Current)
                syncContext.Post(UpdateProgressObject, data);
            else
                UpdateProgressObject(data);
        }

        /// <summary>
        /// Takes an object so it can serve as the SendOrPostCallback for
        /// SynchronizationContext.Post.
        /// </summary>
        void UpdateProgressObject(object e)
        {
            ProgressUpdate?.Invoke(this, (ProgressUpdateEventArgs)e);
        }

        public event ProgressUpdateEventHandler ProgressUpdate;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
