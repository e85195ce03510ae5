/*
 * Imports supplier commission data from a zip archive of CSV sheets into persistent product and
 * descriptor objects that belong to one supplier. LoadFiles runs first: it copies each recognised
 * CSV entry into its ImportFile, checks every file's headers and sets FilesLoaded.
 * ProcessProducts, or ProcessProductsAsync on a worker thread, then loads the supplier's products
 * and all descriptors into shared collections and walks each enabled sheet row by row, matching
 * rows to products by lookup code and creating products where none match. Commits and progress
 * events go through the SynchronizationContext captured in the constructor, and progress messages
 * are queued and flushed at most about once a second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using Expand.Data.Objects;
using DevExpress.Compression;
using System.ComponentModel;
using DevExpress.Spreadsheet;
using Expand;
using System.Data.SqlClient;
using DevExpress.Xpo.DB;

namespace Expand.Data.Importer {
	/// <summary>
	/// Raises PropertyChanged for SkipBaseRemRecords, CancelImport, AutoCommit and FilesLoaded so
	/// that a bound view can follow the import's state.
	/// </summary>
	public class ExpandTelstraBaseCommissionImporter : INotifyPropertyChanged {

		/// <summary>
		/// Number of leading BaseRem rows to pass over; the BaseRem loop starts at row 1 + this
		/// value, so a value of 10 makes row 11 the first one processed. It affects no other sheet.
		/// </summary>
		public int SkipBaseRemRecords {
			get => fSkipBaseRemRecords;
			set {
				// Setting the same value again raises no PropertyChanged event.
				if( fSkipBaseRemRecords.Equals(value))
					return;
				fSkipBaseRemRecords = value;
				OnChanged("SkipBaseRemRecords");
			}
		}
		/// <summary>
		/// Default 0, so no BaseRem rows are skipped.
		/// </summary>
		private int fSkipBaseRemRecords;

		#region COLUMNS FROM BASE REM FILE
		/// <summary>
		/// Expected header names of the BaseRem sheet, passed to DefineColumns in the constructor
		/// and used as column keys in the indexer. All six sheets use the same 22 header strings,
		/// so a constant from one group reads the same-named column in another sheet, which is how
		/// the CXD, Casual, MRO, VAS and Rebate code can index with BaseRem or Ppm constants.
		/// </summary>
		const string cBaseRemLookup_Code = "LOOKUP_CODE";
		const string cBaseRemMeaning = "MEANING";
		const string cBaseRemDescription = "DESCRIPTION";
		const string cBaseRemTag = "TAG";
		const string cBaseRemEnabled_Flag = "ENABLED_FLAG";
		const string cBaseRemStart_Date_Active = "START_DATE_ACTIVE";
		const string cBaseRemEnd_Date_Active = "END_DATE_ACTIVE";
		const string cBaseRemAttribute1 = "ATTRIBUTE1";
		const string cBaseRemAttribute2 = "ATTRIBUTE2";
		const string cBaseRemAttribute3 = "ATTRIBUTE3";
		const string cBaseRemAttribute4 = "ATTRIBUTE4";
		const string cBaseRemAttribute5 = "ATTRIBUTE5";
		const string cBaseRemAttribute6 = "ATTRIBUTE6";
		const string cBaseRemAttribute7 = "ATTRIBUTE7";
		const string cBaseRemAttribute8 = "ATTRIBUTE8";
		const string cBaseRemAttribute9 = "ATTRIBUTE9";
		const string cBaseRemAttribute10 = "ATTRIBUTE10";
		const string cBaseRemAttribute11 = "ATTRIBUTE11";
		const string cBaseRemAttribute12 = "ATTRIBUTE12";
		const string cBaseRemAttribute13 = "ATTRIBUTE13";
		const string cBaseRemAttribute14 = "ATTRIBUTE14";
		const string cBaseRemAttribute15 = "ATTRIBUTE15";
		#endregion
		#region COLUMNS FROM BASE REM VAS FILE
		/// <summary>
		/// Header names of the BaseRem VAS sheet; the same strings as the BaseRem group.
		/// </summary>
		const string cBaseRemVasLookup_Code = "LOOKUP_CODE";
		const string cBaseRemVasMeaning = "MEANING";
		const string cBaseRemVasDescription = "DESCRIPTION";
		const string cBaseRemVasTag = "TAG";
		const string cBaseRemVasEnabled_Flag = "ENABLED_FLAG";
		const string cBaseRemVasStart_Date_Active = "START_DATE_ACTIVE";
		const string cBaseRemVasEnd_Date_Active = "END_DATE_ACTIVE";
		const string cBaseRemVasAttribute1 = "ATTRIBUTE1";
		const string cBaseRemVasAttribute2 = "ATTRIBUTE2";
		const string cBaseRemVasAttribute3 = "ATTRIBUTE3";
		const string cBaseRemVasAttribute4 = "ATTRIBUTE4";
		const string cBaseRemVasAttribute5 = "ATTRIBUTE5";
		const string cBaseRemVasAttribute6 = "ATTRIBUTE6";
		const string cBaseRemVasAttribute7 = "ATTRIBUTE7";
		const string cBaseRemVasAttribute8 = "ATTRIBUTE8";
		const string cBaseRemVasAttribute9 = "ATTRIBUTE9";
		const string cBaseRemVasAttribute10 = "ATTRIBUTE10";
		const string cBaseRemVasAttribute11 = "ATTRIBUTE11";
		const string cBaseRemVasAttribute12 = "ATTRIBUTE12";
		const string cBaseRemVasAttribute13 = "ATTRIBUTE13";
		const string cBaseRemVasAttribute14 = "ATTRIBUTE14";
		const string cBaseRemVasAttribute15 = "ATTRIBUTE15";
		#endregion
		#region COLUMNS FROM CASUAL FILE

		/// <summary>
		/// Header names of the casual sheet, which is read from the PPM casual CSV entry.
		/// </summary>
		const string cPpmLookup_Code = "LOOKUP_CODE";
		const string cPpmMeaning = "MEANING";
		const string cPpmDescription = "DESCRIPTION";
		const string cPpmTag = "TAG";
		const string cPpmEnabled_Flag = "ENABLED_FLAG";
		const string cPpmStart_Date_Active = "START_DATE_ACTIVE";
		const string cPpmEnd_Date_Active = "END_DATE_ACTIVE";
		const string cPpmAttribute1 = "ATTRIBUTE1";
		const string cPpmAttribute2 = "ATTRIBUTE2";
		const string cPpmAttribute3 = "ATTRIBUTE3";
		const string cPpmAttribute4 = "ATTRIBUTE4";
		const string cPpmAttribute5 = "ATTRIBUTE5";
		const string cPpmAttribute6 = "ATTRIBUTE6";
		const string cPpmAttribute7 = "ATTRIBUTE7";
		const string cPpmAttribute8 = "ATTRIBUTE8";
		const string cPpmAttribute9 = "ATTRIBUTE9";
		const string cPpmAttribute10 = "ATTRIBUTE10";
		const string cPpmAttribute11 = "ATTRIBUTE11";
		const string cPpmAttribute12 = "ATTRIBUTE12";
		const string cPpmAttribute13 = "ATTRIBUTE13";
		const string cPpmAttribute14 = "ATTRIBUTE14";
		const string cPpmAttribute15 = "ATTRIBUTE15";
		#endregion
		#region COLUMNS FROM ARO FILE

		/// <summary>
		/// Header names of the MRO/ARO offset sheet.
		/// </summary>
		const string cMroLookup_Code = "LOOKUP_CODE";
		const string cMroMeaning = "MEANING";
		const string cMroDescription = "DESCRIPTION";
		const string cMroTag = "TAG";
		const string cMroEnabled_Flag = "ENABLED_FLAG";
		const string cMroStart_Date_Active = "START_DATE_ACTIVE";
		const string cMroEnd_Date_Active = "END_DATE_ACTIVE";
		const string cMroAttribute1 = "ATTRIBUTE1";
		const string cMroAttribute2 = "ATTRIBUTE2";
		const string cMroAttribute3 = "ATTRIBUTE3";
		const string cMroAttribute4 = "ATTRIBUTE4";
		const string cMroAttribute5 = "ATTRIBUTE5";
		const string cMroAttribute6 = "ATTRIBUTE6";
		const string cMroAttribute7 = "ATTRIBUTE7";
		const string cMroAttribute8 = "ATTRIBUTE8";
		const string cMroAttribute9 = "ATTRIBUTE9";
		const string cMroAttribute10 = "ATTRIBUTE10";
		const string cMroAttribute11 = "ATTRIBUTE11";
		const string cMroAttribute12 = "ATTRIBUTE12";
		const string cMroAttribute13 = "ATTRIBUTE13";
		const string cMroAttribute14 = "ATTRIBUTE14";
		const string cMroAttribute15 = "ATTRIBUTE15";
		#endregion
		#region COLUMNS FROM CXD FILE

		/// <summary>
		/// Header names of the CXD attributes sheet, which feeds product descriptors rather than
		/// products.
		/// </summary>
		const string cCxdLookup_Code = "LOOKUP_CODE";
		const string cCxdMeaning = "MEANING";
		const string cCxdDescription = "DESCRIPTION";
		const string cCxdTag = "TAG";
		const string cCxdEnabled_Flag = "ENABLED_FLAG";
		const string cCxdStart_Date_Active = "START_DATE_ACTIVE";
		const string cCxdEnd_Date_Active = "END_DATE_ACTIVE";
		const string cCxdAttribute1 = "ATTRIBUTE1";
		const string cCxdAttribute2 = "ATTRIBUTE2";
		const string cCxdAttribute3 = "ATTRIBUTE3";
		const string cCxdAttribute4 = "ATTRIBUTE4";
		const string cCxdAttribute5 = "ATTRIBUTE5";
		const string cCxdAttribute6 = "ATTRIBUTE6";
		const string cCxdAttribute7 = "ATTRIBUTE7";
		const string cCxdAttribute8 = "ATTRIBUTE8";
		const string cCxdAttribute9 = "ATTRIBUTE9";
		const string cCxdAttribute10 = "ATTRIBUTE10";
		const string cCxdAttribute11 = "ATTRIBUTE11";
		const string cCxdAttribute12 = "ATTRIBUTE12";
		const string cCxdAttribute13 = "ATTRIBUTE13";
		const string cCxdAttribute14 = "ATTRIBUTE14";
		const string cCxdAttribute15 = "ATTRIBUTE15";
		#endregion
		#region COLUMNS FROM REBATE FILE
		/// <summary>
		/// Header names of the rebate amount sheet.
		/// </summary>
		const string cRebateLookup_Code = "LOOKUP_CODE";
		const string cRebateMeaning = "MEANING";
		const string cRebateDescription = "DESCRIPTION";
		const string cRebateTag = "TAG";
		const string cRebateEnabled_Flag = "ENABLED_FLAG";
		const string cRebateStart_Date_Active = "START_DATE_ACTIVE";
		const string cRebateEnd_Date_Active = "END_DATE_ACTIVE";
		const string cRebateAttribute1 = "ATTRIBUTE1";
		const string cRebateAttribute2 = "ATTRIBUTE2";
		const string cRebateAttribute3 = "ATTRIBUTE3";
		const string cRebateAttribute4 = "ATTRIBUTE4";
		const string cRebateAttribute5 = "ATTRIBUTE5";
		const string cRebateAttribute6 = "ATTRIBUTE6";
		const string cRebateAttribute7 = "ATTRIBUTE7";
		const string cRebateAttribute8 = "ATTRIBUTE8";
		const string cRebateAttribute9 = "ATTRIBUTE9";
		const string cRebateAttribute10 = "ATTRIBUTE10";
		const string cRebateAttribute11 = "ATTRIBUTE11";
		const string cRebateAttribute12 = "ATTRIBUTE12";
		const string cRebateAttribute13 = "ATTRIBUTE13";
		const string cRebateAttribute14 = "ATTRIBUTE14";
		const string cRebateAttribute15 = "ATTRIBUTE15";

		#endregion

		/// <summary>
		/// When set, BaseRem rows are filtered by it: a row whose start date is earlier than
		/// StartFrom is rejected unless its end date is later than StartFrom. A row that started a
		/// month before StartFrom with no end date is rejected, and the same row with an end date
		/// after StartFrom is kept. ProcessBaseRemRecord is the only method here that reads it.
		/// </summary>
		public DateTime? StartFrom { get; set; }

		/// <summary>
		/// Raised by LoadFiles when reading the archive or checking headers throws; LoadFiles then
		/// returns false instead of passing the exception on.
		/// </summary>
		public event ImportExceptionEventHandler ExceptionOccurred;

		/// <summary>
		/// Raised from UpdateProgressObject once for each queued message, in the order the messages
		/// were queued.
		/// </summary>
		public event ProgressUpdateEventHandler ProgressUpdate;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Uses the supplier's session as the single unit of work for all reads, new objects and
		/// commits. The SynchronizationContext current at construction is kept so that later
		/// commits and progress flushes run through it; when there is none, a plain
		/// SynchronizationContext is made, whose Send runs the callback on the calling thread.
		/// </summary>
		public ExpandTelstraBaseCommissionImporter(Supplier Supplier) {
			this.session = Supplier.Session;
			this.Supplier = Supplier;
			this.syncContext = SynchronizationContext.Current;
			if (this.syncContext == null)
				this.syncContext = new SynchronizationContext();
			// All six files go into ImportFiles, and LoadFiles checks the headers of each of them
			// in this order.
			ImportFiles.Add(BaseRem);
			ImportFiles.Add(BaseRemVas);
			ImportFiles.Add(Cxd);
			ImportFiles.Add(Rebate);
			ImportFiles.Add(PpmCasual);
			ImportFiles.Add(Mro);
			// Each file is given the same 22 expected headers, which LoadFiles later checks
			// through IsColumnsMatched.
			BaseRem.DefineColumns(new string[] { cBaseRemLookup_Code, cBaseRemMeaning
				, cBaseRemDescription, cBaseRemTag, cBaseRemEnabled_Flag, cBaseRemStart_Date_Active
				, cBaseRemEnd_Date_Active, cBaseRemAttribute1, cBaseRemAttribute2, cBaseRemAttribute3
				, cBaseRemAttribute4, cBaseRemAttribute5, cBaseRemAttribute6, cBaseRemAttribute7
				, cBaseRemAttribute8, cBaseRemAttribute9	, cBaseRemAttribute10, cBaseRemAttribute11
				, cBaseRemAttribute12, cBaseRemAttribute13	, cBaseRemAttribute14, cBaseRemAttribute15});
			Cxd.DefineColumns(new string[] {cCxdLookup_Code, cCxdMeaning
				, cCxdDescription, cCxdTag, cCxdEnabled_Flag, cCxdStart_Date_Active
				, cCxdEnd_Date_Active, cCxdAttribute1, cCxdAttribute2, cCxdAttribute3
				, cCxdAttribute4, cCxdAttribute5, cCxdAttribute6, cCxdAttribute7
				, cCxdAttribute8, cCxdAttribute9	, cCxdAttribute10, cCxdAttribute11
				, cCxdAttribute12, cCxdAttribute13	, cCxdAttribute14, cCxdAttribute15});
			BaseRemVas.DefineColumns(new string[] {cBaseRemVasLookup_Code, cBaseRemVasMeaning
				, cBaseRemVasDescription, cBaseRemVasTag, cBaseRemVasEnabled_Flag, cBaseRemVasStart_Date_Active
				, cBaseRemVasEnd_Date_Active, cBaseRemVasAttribute1, cBaseRemVasAttribute2, cBaseRemVasAttribute3
				, cBaseRemVasAttribute4, cBaseRemVasAttribute5, cBaseRemVasAttribute6, cBaseRemVasAttribute7
				, cBaseRemVasAttribute8, cBaseRemVasAttribute9	, cBaseRemVasAttribute10, cBaseRemVasAttribute11
				, cBaseRemVasAttribute12, cBaseRemVasAttribute13	, cBaseRemVasAttribute14, cBaseRemVasAttribute15});

			PpmCasual.DefineColumns(new string[] {cPpmLookup_Code, cPpmMeaning, cPpmDescription, cPpmTag
				, cPpmEnabled_Flag, cPpmStart_Date_Active, cPpmEnd_Date_Active, cPpmAttribute1
				, cPpmAttribute2, cPpmAttribute3, cPpmAttribute4, cPpmAttribute5
				, cPpmAttribute6, cPpmAttribute7, cPpmAttribute8, cPpmAttribute9
				, cPpmAttribute10, cPpmAttribute11, cPpmAttribute12, cPpmAttribute13
				, cPpmAttribute14, cPpmAttribute15 });

			Mro.DefineColumns(new string[] {cMroLookup_Code, cMroMeaning, cMroDescription, cMroTag
				, cMroEnabled_Flag, cMroStart_Date_Active, cMroEnd_Date_Active, cMroAttribute1
				, cMroAttribute2, cMroAttribute3, cMroAttribute4, cMroAttribute5
				, cMroAttribute6, cMroAttribute7, cMroAttribute8, cMroAttribute9
				, cMroAttribute10, cMroAttribute11, cMroAttribute12, cMroAttribute13
				, cMroAttribute14, cMroAttribute15});
			Rebate.DefineColumns(new string[] {cRebateLookup_Code, cRebateMeaning, cRebateDescription, cRebateTag
				, cRebateEnabled_Flag, cRebateStart_Date_Active, cRebateEnd_Date_Active, cRebateAttribute1
				, cRebateAttribute2, cRebateAttribute3, cRebateAttribute4, cRebateAttribute5
				, cRebateAttribute6, cRebateAttribute7, cRebateAttribute8, cRebateAttribute9
				, cRebateAttribute10, cRebateAttribute11, cRebateAttribute12, cRebateAttribute13
				, cRebateAttribute14, cRebateAttribute15});
		}

		#region CancelImport
		/// <summary>
		/// Cancel a currently running import job
		/// </summary>
		public bool CancelImport {
			// Polled at the top of each row loop; ProcessProducts resets it to false when it
			// starts, so a cancel set before the import begins is discarded.
			get {
				return fCancelImport;
			}
			set {
				// Setting the current value again raises no event.
				if (fCancelImport == value)
					return;
				fCancelImport = value;
				OnChanged("CancelImport");
			}
		}
		/// <summary>
		/// Gates both the CXD descriptor pass and the BaseRem pass in ProcessProducts.
		/// </summary>
		public bool ProcessBaseRemSheet { get; set; } = true;
		public bool ProcessBaseRemVasSheet { get; set; } = true;
		/// <summary>
		/// Gates the MRO/ARO offset sheet.
		/// </summary>
		public bool ProcessMroAroSheet { get; set; } = true;
		/// <summary>
		/// Gates the PPM casual sheet.
		/// </summary>
		public bool ProcessCasualSheet { get; set; } = true;
		/// <summary>
		/// Gates the rebate amount sheet.
		/// </summary>
		public bool ProcessRebate { get; set; } = true;
		#endregion

		/// <summary>
		/// Filled by LoadFiles from the matching zip entries and read row by row by the sheet
		/// methods.
		/// </summary>
		public ImportFile Cxd = new ImportFile();
		public ImportFile BaseRem = new ImportFile();
		public ImportFile BaseRemVas = new ImportFile();
		public ImportFile Rebate = new ImportFile();
		public ImportFile PpmCasual = new ImportFile();
		public ImportFile Mro = new ImportFile();
		/// <summary>
		/// The six files in the order the constructor added them; LoadFiles walks this list to
		/// check headers.
		/// </summary>
		List<ImportFile> ImportFiles = new List<ImportFile>();
		/// <summary>
		/// Starts at construction time, so the first flush of queued progress happens only once
		/// more than a second has passed since then.
		/// </summary>
		DateTime fLastProgress = DateTime.Now;
		/// <summary>
		/// Progress messages waiting for the next flush; UpdateProgress adds to it and
		/// UpdateProgressObject drains it.
		/// </summary>
		Queue<ProgressUpdateEventArgs> QueuedLogs = new Queue<ProgressUpdateEventArgs>();

		/// <summary>
		/// Returns true only when the archive opened and every file passed its header check.
		/// Entries are matched by substring, so any path prefix before the file name is accepted;
		/// entries that match none of the six names are ignored. "XXTLS_BASE_REM.csv" is not a
		/// substring of "XXTLS_BASE_REM_VAS.csv", so the two BaseRem files do not collide.
		/// </summary>
		public bool LoadFiles(string zipFilePath) {
			try {
				UpdateProgress("Loading OIC file " + zipFilePath + "...");
				using (ZipArchive archive = ZipArchive.Read(zipFilePath)) {
					foreach (ZipItem item in archive) {
						ImportFile importFile = null;
						UpdateProgress("Loading OIC sheet " + item.Name + "...");
						if (item.Name.Contains("XXTLS_BASE_REM.csv")) {
							importFile = BaseRem;
						} else if (item.Name.Contains("XXTLS_BASE_REM_VAS.csv")) {
							importFile = BaseRemVas;
						} else if (item.Name.Contains("XXTLS_CXD_ATTRIBUTES.csv")) {
							importFile = Cxd;
						} else if (item.Name.Contains("XXTLS_MRO_OFFSET_ARO.csv")) {
							importFile = Mro;
						} else if (item.Name.Contains("XXTLS_REBATE_AMOUNT.csv")) {
							importFile = Rebate;
						} else if (item.Name.Contains("XXTLS_PPM_CASUAL.csv")) {
							importFile = PpmCasual;
						}
						if (importFile != null) {
							// The entry is extracted into memory and rewound to position 0;
							// without the Seek, LoadDocument would begin reading at the end of
							// what was just written.
							using (MemoryStream ms = new MemoryStream()) {
								item.Extract(ms);
								ms.Seek(0, SeekOrigin.Begin);
								importFile.LoadDocument(item.Name, ms, DocumentFormat.Csv);
							}
						}
					}
				}
				// Headers are checked only after every entry has been read; the first file that
				// fails throws, and the catch below reports it.
				foreach (ImportFile file in ImportFiles) { 
					UpdateProgress("Matching columns for " + file.FileName);
					if (!file.IsColumnsMatched()) {
						throw new Exception("Invalid column headers in file " + file.FileName);
					}
				}
			} catch (Exception ex) {
				// Any failure, including an unreadable archive, is reported through the event with
				// the archive path, and FilesLoaded keeps its earlier value.
				this.ExceptionOccurred?.Invoke(this, new ExpandImportExceptionEventArgs(ex, "Cannot load Commission Workbook located at " + zipFilePath));
				return false;
			}
			// Reached only after every header check passed.
			this.fFilesLoaded = true;
			this.OnChanged("FilesLoaded");
			// Reset so the "Files Loaded" message reports zero progress.
			CurrentProgress = 0;
			UpdateProgress("Files Loaded");
			return true;

		}
		/// <summary>
		/// Backing field for FilesLoaded; set only on the success path of LoadFiles.
		/// </summary>
		private bool fFilesLoaded;
		/// <summary>
		/// Context captured in the constructor; every commit and progress flush in this class goes
		/// through its Send, which blocks the caller until the callback has run.
		/// </summary>
		private SynchronizationContext syncContext;
		/// <summary>
		/// Assigned to products as their Supplier and used as the source of CurrentProducts.
		/// </summary>
		private Objects.Supplier Supplier;

		/// <summary>
		/// Runs the whole import on the thread pool; commits and progress events still go through
		/// the context captured at construction, and an exception thrown during the import surfaces
		/// through the returned Task.
		/// </summary>
		public Task ProcessProductsAsync() {
			return Task.Run(() => this.ProcessProducts());
		}

		#region AutoCommit
		/// <summary> 
		/// If <c>True</c> save each record as it is imported. If <c>False</c> import all records and require a manual commit  Caution: Manual commit may result in loss of data 
		/// </summary> 
		public bool AutoCommit {
			get {
				return fAutoCommit;
			}
			// Only the Casual, MRO, VAS and Rebate loops read this flag.
			set {
				if (fAutoCommit == value)
					return;
				fAutoCommit = value;
				OnChanged("AutoCommit");
			}
		}
		#endregion
		/// <summary>
		/// Builds or updates product descriptors from the CXD sheet, keyed by the TAG column and
		/// compared without regard to case. Rows with an empty TAG are passed over with no log
		/// result. A new descriptor is added to CurrentProductDescriptors, so later rows with the
		/// same tag update it instead of creating another. It runs before BaseRem in
		/// ProcessProducts, so those descriptors are in the session when products are processed.
		/// </summary>
		void ProcessSheetCxd() {
			CurrentImportFile = Cxd;
			UpdateProgress(string.Format("Processing CXD Attributes sheet with {0} lines", Cxd.RowCount));
			for (int i = 1; i <= Cxd.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					break;
				}

				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing CXD Attribute record, line {0} of {1}...", CurrentProgress, Cxd.RowCount), newlog);
				newlog.FileName = "CXD Attributes";
				newlog.Line = i;
				// The TAG column holds the product code that identifies the descriptor.
				string ProductCode = Cxd[i, cCxdTag];
				newlog.Product = ProductCode;
				if (!string.IsNullOrEmpty(ProductCode)) {
					VendorServiceProductDescriptor descriptor = CurrentProductDescriptors.FirstOrDefault(desc => (desc.ProductCode ?? "").ToLower() == (ProductCode ?? "").ToLower());
					var lookupCode = Cxd[i, cCxdLookup_Code];
					// Lookup code, description, product code and the five data titles are set only
					// when the descriptor is created; later rows with the same tag do not change
					// them.
					if (descriptor == null) {
						descriptor = new VendorServiceProductDescriptor(session);
						descriptor.LookupCode = Cxd[i,cCxdLookup_Code];
						descriptor.Description = Cxd[i, cCxdDescription];
						descriptor.ProductCode = ProductCode;
						descriptor.Data1Title = Cxd[i, cBaseRemAttribute1];
						descriptor.Data2Title = Cxd[i, cBaseRemAttribute2];
						descriptor.Data3Title = Cxd[i, cBaseRemAttribute3];
						descriptor.Data4Title = Cxd[i, cBaseRemAttribute4];
						descriptor.Data5Title = Cxd[i, cBaseRemAttribute5];
						CurrentProductDescriptors.Add(descriptor);
					}  
					// Set on every row for the descriptor, so the last row with that tag decides;
					// only "Y" counts as enabled, and an empty or any other flag marks it
					// obsolete.
					descriptor.IsObsolete = Cxd[i, cBaseRemEnabled_Flag] == "Y" ? false : true;
					DateTime? StartDate = Cxd.DateValue(i, cCxdStart_Date_Active);
					DateTime? EndDate = Cxd.DateValue(i, cCxdEnd_Date_Active);
					// The descriptor keeps the earliest start date seen: a row starting in March
					// followed by one starting in January leaves January.
					if (StartDate != null && (descriptor.StartDate == null || StartDate < descriptor.StartDate))
						descriptor.StartDate = StartDate;
					// A row without an end date clears the descriptor's end date, and a later end
					// date replaces an existing one; when the descriptor has no end date, a dated
					// row leaves it open-ended.
					if (EndDate == null || (descriptor.EndDate != null && EndDate > descriptor.EndDate))
						descriptor.EndDate = EndDate;
					// A missing or non-numeric percent counts as 100.
					int percent = 100;
					if (!int.TryParse(Cxd[i, cBaseRemAttribute6], out percent)) percent = 100;
					// Only rows that have already started set the legacy whole percent, and each
					// such row overwrites the previous value.
					if (StartDate != null && StartDate < DateTime.Now)
						descriptor.PaymentWholePercentLegacy = percent;
					// Only one payment percent is kept per LookupCode, and the first row seen
					// with a start date wins.
					if (StartDate != null && !descriptor.PaymentPercents.Any(p => (p.LookupCode ?? "") == (lookupCode ?? "")))
						descriptor.PaymentPercents.Add(new VendorServiceProductDescriptorPaymentPercent(StartDate.Value, percent, lookupCode));
					// Marked imported only for rows that carried a tag.
					newlog.Imported = true;
				}
			}
			

		}
		void ProcessSheetBaseRem() {
			// The threading check is switched off here and switched back on at the end of the
			// method, or on the cancel path before the early return.
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
			// Progress text is queued before CurrentImportFile changes, so this message still
			// carries the previous file's row count.
			UpdateProgress(string.Format("Processing BaseRem sheet with {0} lines", BaseRem.RowCount));
			CurrentImportFile = BaseRem;

			// Rows are 1-based here; with SkipBaseRemRecords at 10 the loop runs rows 11 to
			// RowCount.
			for (int i = 1 + SkipBaseRemRecords; i <= BaseRem.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
					return;
				}

				// Progress is the row number itself, so a skip makes the reported progress start
				// above zero.
				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing BaseRem record, line {0} of {1}", CurrentProgress, BaseRem.RowCount), newlog);
				newlog.FileName = "BaseRem";
				newlog.Line = i;
				// Each row is handled by ProcessBaseRemRecord with its own log object, which the
				// method fills in.
				ProcessBaseRemRecord(BaseRem, i, newlog);

				// Commits every 50th row (rows 50, 100, 150 and so on) through the captured
				// context, so pending changes are saved in batches during long sheets.
				if (i % 50 == 0)
					syncContext.Send((object obj) => { session.CommitChanges(); }, null);
			}
			// The final commit runs before the SQL below, because that statement works on database
			// rows and sees only what has been committed.
			syncContext.Send((object obj) => { session.CommitChanges(); }, null);
			// Marks as obsolete in the database every descriptor that has no non-obsolete product
			// pointing at it; this applies to all descriptors in the table, not only those of this
			// supplier. The cancel path returns before reaching this.
			session.ExecuteNonQuery("UPDATE tblVendorServiceProductDescriptor SET IsObsolete = 1 WHERE NOT EXISTS (SELECT * FROM tblVendorServiceProduct WHERE tblVendorServiceProduct.Descriptor = tblVendorServiceProductDescriptor.ID AND IsObsolete = 0)");
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
		}

		/// <summary>
		/// Turns one BaseRem row into a product. Checks run in this order: the StartFrom filter,
		/// the product-type list, the lookup, then the start date; any failing check logs a reason
		/// and returns before the product is touched. The row then sets type-specific fields parsed
		/// from the title or attribute columns, the commission and the obsolete state. For Complex
		/// Data rows with a positive ATTRIBUTE10 it calls itself once more with c2f set, producing
		/// a separate C2F bonus product from the same row.
		/// </summary>
		public void ProcessBaseRemRecord(ImportFile BaseRem, int i, CommissionImportLog newlog, bool c2f = false) {
			var ProductType = BaseRem[i, cBaseRemAttribute2];
			newlog.ProductType = ProductType;
			newlog.Product = BaseRem[i, cBaseRemDescription];
			// Types not in this list are rejected before any product is looked up or created.
			List<string> EnabledProductTypes = new List<string> { "Voice Plans", "TID", "TBB", "Post Paid Mobile", "Fixed Voice", "Fixed Line", "DOT", "IAAS", "Complex Data", "Business Application", "Bundle", "Broadband Wireless", "BasicData", "BizEssentials", "Broadband Fixed" };
			var StartDate = BaseRem.DateValue(i, cBaseRemStart_Date_Active);
			var EndDate = BaseRem.DateValue(i, cBaseRemEnd_Date_Active);
			// The end-date check can re-allow a row the start-date check rejected, and a row with
			// no start date passes this filter but is rejected further down.
			if (StartFrom != null) {
				bool Allowed = true;
				if (StartDate != null) {
					if (StartDate.Value < StartFrom.Value)
						Allowed = false;
				}
				if (EndDate != null) {
					if (EndDate.Value > StartFrom.Value)
						Allowed = true;
				}
				if (!Allowed) {
					newlog.Imported = false;
					newlog.ErrorDescription = "Before Start From Date";
					return;
				}
			}
			if (!EnabledProductTypes.Contains(ProductType)) {
				newlog.Imported = false;
				newlog.ErrorDescription = "Product Type Not Supported currently";
				return;
			}
			// Set only for IAAS rows; such rows still update title, dates and supplier, but their
			// commission and obsolete state are left as they were.
			bool Dontimport = false;
			VendorServiceProduct product = null;
			// ATTRIBUTE8 supplies the commission code and TAG the legacy product code.
			var CommissionCode = BaseRem[i, cBaseRemAttribute8];
			var LegacyProductCode = BaseRem[i, cBaseRemTag];
			// The C2F pass appends the suffix to the commission code, so "ABC" becomes "ABCC2F".
			if (c2f)
				CommissionCode = CommissionCode + "C2F";
			// Falls back to TAG only when the indexer returns null for LOOKUP_CODE.
			var LookupCode = BaseRem[i, cBaseRemLookup_Code] ?? LegacyProductCode;
			if (string.IsNullOrEmpty(CommissionCode))
				CommissionCode = LegacyProductCode;
			// Matching ignores case. The C2F pass matches only products whose CommissionCode ends in
			// "C2F" and the base pass only the others, so the bonus row and the base row stay
			// separate products that share one LookupCode.
			product = CurrentProducts.FirstOrDefault(p => (p.LookupCode?.ToLower() ?? "") == (LookupCode.ToLower() ?? "") && (p.CommissionCode?.EndsWith("C2F") ?? false) == c2f);
			
			
			// Nothing on the product changes for a row without a start date; the reported row
			// number is i + 1.
			if (StartDate == null) {
				newlog.ErrorDescription = string.Format("Commission StartDate was invalid for row {0} value was {1}", i + 1, BaseRem[i, cBaseRemStart_Date_Active]);
				newlog.Imported = false;
				return;
			}
			// A new product gets its codes and Category only here, so later rows never change an
			// existing product's codes or category.
			if (product == null) {
				product = new VendorServiceProduct(session);
				newlog.IsNewProduct = true;

				product.CommissionCode = CommissionCode;
				product.ProductCode = LegacyProductCode;
				product.LookupCode = LookupCode;
				product.Category = ProductType;
				// Commits through the captured context right after the product is created, with
				// the rest of its fields saved by later commits.
				syncContext.Send((object obj) => { session.CommitChanges(); }, null);
			} 
			// CommissionRateGroup follows Category, which was set at creation, so an existing
			// product keeps its original group.
			product.CommissionRateGroup = product.Category;
			// Runs before the type-specific fields, and the Complex Data branch below reads the
			// product's Descriptor.
			product.UpdateDescriptor(false);
			product.EffectiveFrom = StartDate.Value;
			// An empty end date in the row leaves any earlier EffectiveTill in place, unlike the
			// other sheets, which clear it.
			if (EndDate != null)
				product.EffectiveTill = EndDate;
			product.Title = BaseRem[i, cBaseRemDescription];
			// Each case sets the service type and, for some types, splits the title on spaces into
			// Data1 to Data5 and a Group; the word positions used assume a fixed title layout, and
			// a title with fewer words than an index used throws.
			switch (ProductType) {
				case "PayTV":
					break;
				case "Voice Plans":
					product.Data1 = BaseRem[i, cBaseRemAttribute6];
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					// Words 2 and 3 of an A4B title map to Data1 and Data2, and words 4 and 6 are
					// copied. For "A4B X Act Base Y Z W", Data1 is "Activation", Data2 "Base",
					// Data3 "Y" and Data4 "W". An unrecognised word leaves the earlier value, so
					// Data1 stays as ATTRIBUTE6.
					if (product.Title.StartsWith("A4B")) {
						var data = product.Title.Split(' ');
						switch (data[2]) {
							case "Act":
								product.Data1 = "Activation";
								break;
							case "Rec":
								product.Data1 = "Recontract";
								break;
						}
						switch (data[3]) {
							case "Base":
								product.Data2 = "Base";
								break;
							case "1.00%":
							case "1.0%":
							case "1%":
								product.Data2 = "Churn Risk";
								break;
							case "1.50%":
							case "1.5%":
								product.Data2 = "Incremental";
								break;
							case "2.0%":
								product.Data2 = "Acquisition";
								break;
							case "Renewal":
								product.Data2 = "Renewal";
								break;
						}
						product.Data3 = data[4];
						product.Data4 = data[6];
					}
					break;
				case "TID":
					product.ServiceType = VendorServiceTypeEnum.TID;
					var datum = product.Title.Split(' ');
					// Titles are tested in this order, and the final else catches every other TID
					// title, so a more specific prefix must be tested before it.
					if (product.Title.StartsWith("Stnd") | product.Title.StartsWith("Multi")) {
						product.Group = "TID Standalone";
						// Overrides any end date from the row with a fixed date from the code,
						// which also makes the product obsolete further down.
						product.EffectiveTill = new DateTime(2018, 7, 1);
						product.Data1 = datum[0];
						product.Data2 = datum[1];
						product.Data3 = datum[2];
						product.Data4 = datum[3];
						// Single letters expand: "N" becomes "New" and "W" becomes "Winback"; any
						// other value is kept.
						if (product.Data4 == "N")
							product.Data4 = "New";
						else if (product.Data4 == "W")
							product.Data4 = "Winback";
					} else if (product.Title.StartsWith("TID Standalone")) {
						product.Group = "TID Standalone";
						// For "TID Standalone 100M 12 N", Data1 is "100M", Data2 "12" and Data3
						// "New". For an Unlimited title such as "TID Standalone Unlimited 10 M N",
						// word 4 is joined onto Data2, giving "10M", and Data3 comes from word 5.
						product.Data1 = datum[2];
						product.Data2 = datum[3] + (datum[2] == "Unlimited" ? datum[4] : "");
						product.Data3 = datum[2] == "Unlimited" ? datum[5] : datum[4];
						if (product.Data3 == "N")
							product.Data3 = "New";
						else if (product.Data3 == "W")
							product.Data3 = "Winback";

					} else if (product.Title.StartsWith("Eth")) {
						product.Group = "TID Ethernet 2017";
						// The SP suffix is added first, and a Lite title then replaces the whole
						// group, so Lite titles never carry SP.
						if (product.Title.EndsWith("SP"))
							product.Group += " SP";
						if (datum[1] == "Lite")
							product.Group = "TID Ethernet Lite 2017";
						product.Data1 = datum[1];
						product.Data2 = datum[3];
						product.Data3 = datum[4];
						product.Data4 = datum[5];
						// Short zone codes are expanded to their zone labels; any other value is
						// kept unchanged.
						switch (product.Data4) {
							case "CBD":
								product.Data4 = "Zone 1 / CBD";
								break;
							case "Met":
								product.Data4 = "Zone 2 / MET";
								break;
							case "Urb":
								product.Data4 = "Zone 3 / URB";
								break;
							case "Reg":
								product.Data4 = "Zone 4 / REG";
								break;
						}
						product.Data5 = datum[6];
						if (product.Data5 == "N")
							product.Data5 = "New";
						else if (product.Data5 == "W")
							product.Data5 = "Winback";

					} else if (product.Title.StartsWith("TID Ethernet Single Uplink Premium")) {
						product.Group = "TID Ethernet 2017 PP";
						product.Data1 = "SU";
						product.Data2 = "20Mpbs";
						product.Data3 = "Unlimited";
						product.Data4 = datum[8];
						// New or Winback is taken from the TAG code's last letter rather than from
						// the title.
						product.Data5 = LegacyProductCode.EndsWith("W") ? "Winback" : "New";
					} else if (product.Title.StartsWith("TID Ethernet over nbn")) {
						product.Group = "TID Ethernet over NBN";
						product.Data1 = "NBN";
						product.Data2 = datum[5];
						product.Data3 = datum[6];
						// Data4 joins words 7 and 8 with a space.
						product.Data4 = datum[7] + " " + datum[8];
						product.Data5 = datum[9] == "W" ? "Winback" : "New";
					} else if (product.Title.Contains("Mrk Promo")) {
						product.Group = "TID Ethernet 2018 Mrk Promo";
						product.Data1 = datum[1];
						product.Data2 = datum[3];
						product.Data3 = datum[4];
						// Normalises the zone word: "Z2" and "Zone2" both become "Zone 2".
						product.Data4 = "Zone " + datum[5].Replace("Zone", "").Replace("Z", "");
						product.Data5 = datum[9] == "W" ? "Winback" : "New";
					} else { 
						product.Group = "TID Ethernet 2018";
						// A "-AC" suffix on word 7 moves the product into the promo group, and the
						// suffix is stripped from Data4.
						if (datum[7].EndsWith("-AC"))
							product.Group = "TID Ethernet Promo (Acq Campaign) 2018";
						product.Data1 = datum[2];
						product.Data2 = datum[4];
						product.Data3 = datum[5];
						product.Data4 = datum[6] + " " + datum[7].Replace("-AC", "");
						product.Data5 = datum[8] == "W" ? "Winback" : "New";
					}
					break;
				case "TBB":
					product.ServiceType = VendorServiceTypeEnum.TBB;
					break;
				case "Post Paid Mobile":
					product.ServiceType = VendorServiceTypeEnum.PostPaidMobile;
					// For this type the commission code is always reset to the TAG code, replacing
					// whatever ATTRIBUTE8 or the C2F suffix supplied.
					product.CommissionCode = LegacyProductCode;
					product.Group = BaseRem[i, cBaseRemAttribute5];
					// Term and MonthlyRetailRevenue are read as integers, and ATTRIBUTE4 is also
					// kept as text in Data1.
					product.Term = BaseRem.IntegerValue(i, cBaseRemAttribute3);
					product.MonthlyRetailRevenue = BaseRem.IntegerValue(i, cBaseRemAttribute4);
					product.Data1 = BaseRem[i, cBaseRemAttribute4];
					product.Data5 = "Plan";
					break;
				case "IAAS":
					// These two generic titles get ATTRIBUTE1 appended to tell them apart.
					if (product.Title == "Professional Service - Managed Service" | product.Title == "Professional Service - Private Cloud")
						product.Title = product.Title + " " + BaseRem[i, cBaseRemAttribute1];
					Dontimport = true;
					break;
				case "Fixed Voice":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					break;
				case "Fixed Line":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					break;
				case "DOT":
					product.ServiceType = VendorServiceTypeEnum.TBB;
					break;
				case "Complex Data":
					product.ServiceType = VendorServiceTypeEnum.ComplexData;
					// Without ATTRIBUTE9 only titles starting "BusIP" get a group and title; other
					// such rows keep their earlier values.
					if (string.IsNullOrEmpty(BaseRem[i, cBaseRemAttribute9])) {
						var title = BaseRem[i, cBaseRemDescription];
						if (title.StartsWith("BusIP")) {
							product.Group = "Business IP 2017";
							product.Title = title;
						}
					} else {

						product.Title = BaseRem[i, cBaseRemAttribute9];
						// Group comes from the descriptor's description, or "Other" when there is
						// no descriptor.
						product.Group = product.Descriptor?.Description ?? "Other";
						product.Data1 = BaseRem[i, cBaseRemAttribute3];
						product.Data2 = BaseRem[i, cBaseRemAttribute4];
						product.Data3 = BaseRem[i, cBaseRemAttribute5];
						product.Data4 = BaseRem[i, cBaseRemAttribute6];
						// Data5 priority: a non-empty ATTRIBUTE14 wins, then the C2F label in the
						// bonus pass, then ATTRIBUTE7.
						if (c2f)
							product.Data5 = "C2F Bonus";
						else
							product.Data5 = BaseRem[i, cBaseRemAttribute7];
						if (!string.IsNullOrEmpty(BaseRem[i, cBaseRemAttribute14]))
							product.Data5 = BaseRem[i, cBaseRemAttribute14];
						// An empty ATTRIBUTE9 title falls back to the group name.
						if (string.IsNullOrEmpty(product.Title))
							product.Title = product.Group;
					}
					break;
				case "Business Application":
					product.ServiceType = VendorServiceTypeEnum.TBB;
					break;
				case "Bundle":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					product.Term = BaseRem.IntegerValue(i, cBaseRemAttribute3);
					product.Data1 = BaseRem[i, cBaseRemAttribute3];
					product.Data2 = BaseRem[i, cBaseRemAttribute4];
					break;
				case "Broadband Wireless":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					product.Term = BaseRem.IntegerValue(i, cBaseRemAttribute3);
					product.Data1 = BaseRem[i, cBaseRemAttribute3];
					break;
				case "BasicData":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					break;
				case "BizEssentials":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					break;
				case "Broadband Fixed":
					product.ServiceType = VendorServiceTypeEnum.Fixed;
					product.Term = BaseRem.IntegerValue(i, cBaseRemAttribute3);
					product.Data1 = BaseRem[i, cBaseRemAttribute3];
					product.Data2 = BaseRem[i, cBaseRemAttribute4];
					break;
				default:
					newlog.Imported = false;
					newlog.ErrorDescription = "No data formatter available";
					break;
			}
			newlog.Product = product.Title;
			int percent = 100;
			if (product.Descriptor != null)
				int.TryParse(product.Descriptor.PaymentWholePercent() + "", out percent);
			if (!Dontimport) {
				// The C2F pass takes the commission from ATTRIBUTE10 and the base pass from
				// ATTRIBUTE1; the sale commission is set equal to the vendor commission.
				if (c2f) {
					product.TotalBaseVendorCommission = BaseRem.DecimalValue(i, cBaseRemAttribute10);
				} else {
					product.TotalBaseVendorCommission = BaseRem.DecimalValue(i, cBaseRemAttribute1);
				}
				product.TotalBaseSaleCommission = product.TotalBaseVendorCommission;
				// Any product with an EffectiveTill, including one kept from an earlier import, is
				// marked obsolete; the "newly obsoleted" flag is set only when it was not obsolete
				// before. Nothing in this method clears IsObsolete.
				if (product.EffectiveTill != null) {
					if (!product.IsObsolete)
						newlog.IsNewlyObsoletedProduct = true;
					product.IsObsolete = true;
					newlog.IsObsoletedProduct = true;
				}
			}
			newlog.Imported = true;
			// In this sheet the supplier is assigned whether or not AutoCommit is on.
			if (product != null)
				product.Supplier = Supplier;

			// Recursion goes one level deep, since the nested call has c2f set. It reuses the same
			// row and log, so the log ends up describing the C2F product.
			if (!c2f ) { 
				if (ProductType == "Complex Data" && BaseRem.DecimalValue(i, cBaseRemAttribute10) > 0)
					ProcessBaseRemRecord(BaseRem, i, newlog, c2f: true);
			}
		}

		/// <summary>
		/// Single unit of work shared by every sheet; changes collect in it until CommitChanges
		/// runs.
		/// </summary>
		DevExpress.Xpo.UnitOfWork session;


		/// <summary>
		/// Runs the enabled sheets in a fixed order: CXD, BaseRem, VAS, Rebate, Casual, MRO. CXD
		/// comes first so descriptors exist before BaseRem products use them. CurrentProducts is
		/// the supplier's own product collection, while CurrentProductDescriptors holds every
		/// descriptor in the session, not only this supplier's.
		/// </summary>
		public void ProcessProducts() {
			CancelImport = false;
			CurrentProducts = Supplier.Products;
			CurrentProductDescriptors = new XPCollection<VendorServiceProductDescriptor>(session);
			UpdateProgress(string.Format("Loaded BMS Data, {0} current products and {1} product descriptors", CurrentProducts.Count, CurrentProductDescriptors.Count));
			if (ProcessBaseRemSheet)
				ProcessSheetCxd();
			if (ProcessBaseRemSheet)
				ProcessSheetBaseRem();
			if (ProcessBaseRemVasSheet)
				ProcessSheetBaseRemVas();
			if (ProcessRebate)
				ProcessSheetRebate();
			if (ProcessCasualSheet)
				ProcessSheetCasual();
			if (ProcessMroAroSheet)
				ProcessSheetMro();
			// A final commit saves whatever the last batch left pending.
			syncContext.Send((object obj) => { session.CommitChanges(); }, null);
			// Flushes progress messages queued in the last second, which the time check in
			// UpdateProgress would otherwise hold back.
			syncContext.Send(UpdateProgressObject, null);
		}
		/// <summary>
		/// Imports casual rows as Post Paid Mobile products matched by lookup code without regard
		/// to case. Unlike BaseRem, there is no C2F distinction and EffectiveTill is cleared when
		/// the row has no end date.
		/// </summary>
		void ProcessSheetCasual() {
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
			UpdateProgress(string.Format("Processing Casual sheet with {0} lines", PpmCasual.RowCount));
			CurrentImportFile = PpmCasual;
			for (int i = 1; i <= PpmCasual.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					break;
				}

				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing Casual record, line {0} of {1}", CurrentProgress, PpmCasual.RowCount), newlog);
				newlog.FileName = "PPM_CASUAL";
				newlog.Line = i;
				newlog.ProductType = "Casual";
				// A provisional label from ATTRIBUTE3 and ATTRIBUTE1; it is replaced by the
				// product title once the row is processed.
				newlog.Product = PpmCasual[i, cBaseRemAttribute3] + " " + PpmCasual[i, cBaseRemAttribute1];

				// A missing TAG becomes an empty string, so LookupCode is never null and ToLower
				// below cannot fail.
				var LegacyCode = PpmCasual[i, cPpmTag] ?? "";
				var CommissionCode = LegacyCode;
				var LookupCode = PpmCasual[i, cPpmLookup_Code] ?? LegacyCode;
				var PlanCode = PpmCasual[i, cBaseRemAttribute14];
				VendorServiceProduct product = CurrentProducts.FirstOrDefault(p => (p.LookupCode?.ToLower() ?? "") == (LookupCode.ToLower() ?? ""));


				var StartDate = PpmCasual.DateValue(i, cPpmStart_Date_Active);
				var EndDate = PpmCasual.DateValue(i, cPpmEnd_Date_Active);
				if (StartDate == null) {
					newlog.ErrorDescription = string.Format("Commission StartDate was invalid for row {0} value was {1}", i + 1, PpmCasual[i, cPpmStart_Date_Active]);
					newlog.Imported = false;
				} else {
					if (product == null) {
						product = new VendorServiceProduct(session);
						// The new product is added to CurrentProducts, so later rows with the same
						// lookup code update it instead of creating a duplicate. VAS and Rebate do
						// the same.
						CurrentProducts.Add(product);

						// This commit runs before the codes below are assigned, so those values
						// are saved by a later commit.
						syncContext.Send((object obj) => { session.CommitChanges(); }, null);
						newlog.IsNewProduct = true;

						product.CommissionCode = CommissionCode;
						product.ProductCode = LegacyCode;
						product.LookupCode = LookupCode;
						product.ServiceType = VendorServiceTypeEnum.PostPaidMobile;
						product.Category = "Post Paid Mobile";
						product.Data5 = "Casual";
					}

					// Category and Data5 are set only for new products, while the fields from here
					// on are rewritten on every row.
					product.CommissionRateGroup = "Post Paid Mobile";
					product.EffectiveFrom = StartDate.Value;
					if (EndDate != null)
						product.EffectiveTill = EndDate;
					else
						product.EffectiveTill = null;
					// Title comes from ATTRIBUTE7 and Group from the plan code in ATTRIBUTE14.
					product.Title = PpmCasual[i, cPpmAttribute7];
					newlog.Product = product.Title;
					product.Group = PlanCode;
					product.Data4 = PpmCasual[i, cPpmDescription];
					// Commission comes from ATTRIBUTE1.
					product.TotalBaseVendorCommission = PpmCasual.DecimalValue(i, cPpmAttribute1);
					product.TotalBaseSaleCommission = product.TotalBaseVendorCommission;
					if (product.EffectiveTill != null) {
						if (!product.IsObsolete)
							newlog.IsNewlyObsoletedProduct = true;
						product.IsObsolete = true;
						newlog.IsObsoletedProduct = true;
					}
					newlog.Imported = true;
					// The supplier is set and the periodic commits happen only when AutoCommit is
					// on. With AutoCommit off, a product created here is still linked to the
					// supplier by CurrentProducts.Add.
					if (product != null && AutoCommit) {
						product.Supplier = Supplier;
						if (i % 50 == 0)
							this.syncContext.Send((object obj) => { session.CommitChanges(); }, null);
					}
				}

			}
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
		}
		/// <summary>
		/// Imports ARO, APRO and MRO offset rows as Post Paid Mobile products. Rows of any other
		/// type are passed over with no log result. An existing product is rewritten only when its
		/// row's flag is "R", while a new product is always filled in.
		/// </summary>
		void ProcessSheetMro() {
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
			UpdateProgress(string.Format("Processing Aro sheet with {0} lines", Mro.RowCount));
			CurrentImportFile = Mro;
			for (int i = 1; i <= Mro.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					break;
				}

				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing Aro record, line {0} of {1}", CurrentProgress, Mro.RowCount), newlog);
				newlog.FileName = "MRO_OFFSET_ARO";
				newlog.Line = i;
				newlog.ProductType = "Aro";
				newlog.Product = Mro[i, cBaseRemAttribute3] + " " + Mro[i, cBaseRemAttribute1];

				// The legacy code here comes from the DESCRIPTION column, not TAG.
				var LegacyCode = Mro[i, cBaseRemDescription];
				var CommissionCode = LegacyCode;
				var LookupCode = Mro[i, cPpmLookup_Code] ?? LegacyCode;
				// Only an exact "R" counts as enabled, and a missing flag is read as "N".
				bool Enabled = (Mro[i, cMroEnabled_Flag] ?? "N") == "R" ? true : false;

				string Type = Mro[i, cBaseRemAttribute3];
				if (Type != "ARO" & Type != "APRO" & Type != "MRO")
					continue;
				VendorServiceProduct product = CurrentProducts.FirstOrDefault(p => (p.LookupCode?.ToLower() ?? "") == (LookupCode.ToLower() ?? ""));


				var StartDate = Mro.DateValue(i, cPpmStart_Date_Active);
				var EndDate = Mro.DateValue(i, cPpmEnd_Date_Active);
				if (StartDate == null) {
					newlog.ErrorDescription = string.Format("Commission StartDate was invalid for row {0} value was {1}", i + 1, Mro[i, cPpmStart_Date_Active]);
					newlog.Imported = false;
				} else {
					if (product == null) {
						product = new VendorServiceProduct(session);
						CurrentProducts.Add(product);

						syncContext.Send((object obj) => { session.CommitChanges(); }, null);
						newlog.IsNewProduct = true;

						product.CommissionCode = CommissionCode;
						product.ProductCode = LegacyCode;
						product.LookupCode = LookupCode;
						product.Category = "Post Paid Mobile";
						product.CommissionRateGroup = "Post Paid Mobile";
					}

					// A disabled row still matches its product and logs it as imported, but
					// changes none of its fields.
					if (newlog.IsNewProduct || Enabled) {
						product.EffectiveFrom = StartDate.Value;
						if (EndDate != null)
							product.EffectiveTill = EndDate;
						else
							product.EffectiveTill = null;
						product.Title = Mro[i, cMroAttribute9];
						// When ATTRIBUTE9 is empty, ARO and APRO titles are built from ATTRIBUTE3
						// and ATTRIBUTE1, while MRO titles use ATTRIBUTE4.
						if (string.IsNullOrEmpty(product.Title))
							product.Title = Type.StartsWith("A") ? Mro[i, cBaseRemAttribute3] + " " + Mro[i, cBaseRemAttribute1] : Mro[i, cBaseRemAttribute4];
						newlog.Product = product.Title;
						product.Group = Type;
						// Any type starting with "A", including APRO, is treated as ARO, for both
						// Data5 and IsAro.
						product.Data5 = Type.StartsWith("A") ? "ARO" : "MRO";
						product.Data1 = Mro[i, cBaseRemAttribute1];
						if (Type.StartsWith("A"))
							product.IsAro = true;
						else if (Type.StartsWith("M"))
							product.IsMro = true;
						// In this sheet the commission amount is read from the TAG column.
						product.TotalBaseVendorCommission = Mro.DecimalValue(i, cMroTag);
						product.TotalBaseSaleCommission = product.TotalBaseVendorCommission;
						if (product.EffectiveTill != null) {
							if (!product.IsObsolete)
								newlog.IsNewlyObsoletedProduct = true;
							product.IsObsolete = true;
							newlog.IsObsoletedProduct = true;
						}
					}
					// Set for every row with a start date, whether or not the product was updated.
					newlog.Imported = true;
					if (product != null && AutoCommit) {
						product.Supplier = Supplier;
						if (i % 50 == 0)
							this.syncContext.Send((object obj) => { session.CommitChanges(); }, null);
					}
				}

			}
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
		}

		/// <summary>
		/// Imports value-added-service rows as "Vas" products matched by lookup code. A new product
		/// is added to CurrentProducts, so repeated lookup codes update one product.
		/// </summary>
		void ProcessSheetBaseRemVas() {
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
			UpdateProgress(string.Format("Processing BaseRemVas sheet with {0} lines", BaseRemVas.RowCount));
			CurrentImportFile = BaseRemVas;
			for (int i = 1; i <= BaseRemVas.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					break;
				}

				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing BaseRemVas record, line {0} of {1}", CurrentProgress, BaseRemVas.RowCount), newlog);
				newlog.FileName = "BaseRemVas";
				newlog.Line = i;
				newlog.ProductType = "Vas";
				newlog.Product = BaseRemVas[i, cBaseRemDescription];

				var LegacyCode = BaseRemVas[i, cBaseRemVasTag] ?? "";
				var CommissionCode = LegacyCode;
				var LookupCode = BaseRemVas[i, cBaseRemVasLookup_Code] ?? LegacyCode;
				VendorServiceProduct product = CurrentProducts.FirstOrDefault(p => (p.LookupCode?.ToLower() ?? "") == (LookupCode?.ToLower() ?? ""));


				var StartDate = BaseRemVas.DateValue(i, cBaseRemVasStart_Date_Active);
				var EndDate = BaseRemVas.DateValue(i, cBaseRemVasEnd_Date_Active);
				if (StartDate == null) {
					newlog.ErrorDescription = string.Format("Commission StartDate was invalid for row {0} value was {1}", i + 1, BaseRemVas[i, cBaseRemVasStart_Date_Active]);
					newlog.Imported = false;
				} else {
					if (product == null) {
						product = new VendorServiceProduct(session);
						CurrentProducts.Add(product);
						syncContext.Send((object obj) => { session.CommitChanges(); }, null);
						newlog.IsNewProduct = true;

						product.CommissionCode = CommissionCode;
						product.ProductCode = LegacyCode;
						product.LookupCode = LookupCode;
						product.Category = "Vas";
					}

					product.CommissionRateGroup = "Vas";
					product.EffectiveFrom = StartDate.Value;
					if (EndDate != null)
						product.EffectiveTill = EndDate;
					else
						product.EffectiveTill = null;
					product.Title = BaseRemVas[i, cBaseRemVasDescription];
					newlog.Product = product.Title;
					// Group comes from ATTRIBUTE2 unless ATTRIBUTE14 holds the literal marker
					// tested below, in which case the group becomes that marker; Data5 always
					// takes ATTRIBUTE14.
					product.Group = BaseRemVas[i, cBaseRemVasAttribute2];
					product.Data1 = BaseRemVas[i, cBaseRemVasAttribute3];
					product.Data5 = BaseRemVas[i, cBaseRemVasAttribute14];
					if (BaseRemVas[i, cBaseRemVasAttribute14] == "NAVMAN")
						product.Group = "NAVMAN";
					// Commission comes from ATTRIBUTE1.
					product.TotalBaseVendorCommission = BaseRemVas.DecimalValue(i, cBaseRemVasAttribute1);
					product.TotalBaseSaleCommission = product.TotalBaseVendorCommission;
					if (product.EffectiveTill != null) {
						if (!product.IsObsolete)
							newlog.IsNewlyObsoletedProduct = true;
						product.IsObsolete = true;
						newlog.IsObsoletedProduct = true;
					}
					newlog.Imported = true;
					if (product != null && AutoCommit) {
						product.Supplier = Supplier;
						if (i % 50 == 0)
							this.syncContext.Send((object obj) => { session.CommitChanges(); }, null);
					}
				}

			}
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
		}

		/// <summary>
		/// Imports rebate rows as "Post Paid Mobile Rebate" products matched by lookup code. Like
		/// the other non-BaseRem sheets, it clears EffectiveTill when the row has no end date.
		/// </summary>
		void ProcessSheetRebate() {
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
			UpdateProgress(string.Format("Processing Rebate sheet with {0} lines", Rebate.RowCount));
			CurrentImportFile = Rebate;
			for (int i = 1; i <= Rebate.RowCount; i++) {
				if (CancelImport) {
					UpdateProgress("Import Cancelled");
					break;
				}

				CurrentProgress = i;
				CommissionImportLog newlog = new CommissionImportLog(syncContext);
				UpdateProgress(string.Format("Processing Rebate record, line {0} of {1}", CurrentProgress, Rebate.RowCount), newlog);
				newlog.FileName = "Rebate";
				newlog.Line = i;
				newlog.ProductType = "Post Paid Mobile Rebate";
				newlog.Product = Rebate[i, cBaseRemDescription];

				var LegacyCode = Rebate[i, cRebateTag] ?? "";
				var CommissionCode = LegacyCode;
				var LookupCode = Rebate[i, cRebateLookup_Code] ?? LegacyCode;
				VendorServiceProduct product = CurrentProducts.FirstOrDefault(p => (p.LookupCode?.ToLower() ?? "") == (LookupCode?.ToLower() ?? ""));


				var StartDate = Rebate.DateValue(i, cRebateStart_Date_Active);
				var EndDate = Rebate.DateValue(i, cRebateEnd_Date_Active);
				if (StartDate == null) {
					newlog.ErrorDescription = string.Format("Commission StartDate was invalid for row {0} value was {1}", i + 1, Rebate[i, cRebateStart_Date_Active]);
					newlog.Imported = false;
				} else {
					if (product == null) {
						product = new VendorServiceProduct(session);
						CurrentProducts.Add(product);
						syncContext.Send((object obj) => { session.CommitChanges(); }, null);
						newlog.IsNewProduct = true;

						product.CommissionCode = CommissionCode;
						product.ProductCode = LegacyCode;
						product.LookupCode = LookupCode;
						product.Category = "Post Paid Mobile Rebate";
					}

					// Follows the product's existing Category, so a product first created by
					// another sheet under the same lookup code keeps that sheet's category and
					// rate group.
					product.CommissionRateGroup = product.Category;
					product.EffectiveFrom = StartDate.Value;
					if (EndDate != null)
						product.EffectiveTill = EndDate;
					else
						product.EffectiveTill = null;
					product.Title = Rebate[i, cRebateDescription];
					newlog.Product = product.Title;
					// Commission comes from ATTRIBUTE1.
					product.TotalBaseVendorCommission = Rebate.DecimalValue(i, cRebateAttribute1);
					product.TotalBaseSaleCommission = product.TotalBaseVendorCommission;
					if (product.EffectiveTill != null) {
						if (!product.IsObsolete)
							newlog.IsNewlyObsoletedProduct = true;
						product.IsObsolete = true;
						newlog.IsObsoletedProduct = true;
					}
					newlog.Imported = true;
					if (product != null && AutoCommit) {
						product.Supplier = Supplier;
						if (i % 50 == 0)
							this.syncContext.Send((object obj) => { session.CommitChanges(); }, null);
					}
				}

			}
			DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = false;
		}

		/// <summary>
		/// Raises PropertyChanged on the calling thread, which may be the import worker.
		/// </summary>
		void OnChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region FilesLoaded
		/// <summary> 
		/// True if all the files were loaded successfully 
		/// </summary> 
		public bool FilesLoaded {
			// Read-only. It becomes true after a successful LoadFiles, and nothing in this class
			// sets it back to false.
			get {
				return this.fFilesLoaded;
			}
		}
		#endregion

		#region CurrentImportFile
		/// <summary> 
		/// Defines the current Import file to report progress for generating progress notifications
		/// </summary> 
		public ImportFile CurrentImportFile {
			get {
				return this.fCurrentImportFile;
			}
			// Resets progress, so each sheet's progress counts from zero against its own row
			// count.
			set {
				this.fCurrentImportFile = value;
				CurrentProgress = 0;
			}
		}
		private ImportFile fCurrentImportFile;
		/// <summary>
		/// Backing field for CancelImport, read at the top of every row loop.
		/// </summary>
		private bool fCancelImport;
		/// <summary>
		/// Backing field for AutoCommit. When false, the Casual, MRO, VAS and Rebate sheets skip
		/// both the supplier assignment and the commit every 50 rows, leaving their changes to the
		/// final commit in ProcessProducts. BaseRem commits regardless.
		/// </summary>
		private bool fAutoCommit;
		/// <summary>
		/// Reloaded by each ProcessProducts call and shared by all sheets, so a product created by
		/// one sheet can be found by a later sheet with the same lookup code.
		/// </summary>
		XPCollection<VendorServiceProduct> CurrentProducts;
		XPCollection<VendorServiceProductDescriptor> CurrentProductDescriptors;
		#endregion
		/// <summary>
		/// Current row of the current sheet, reported in each progress message alongside that
		/// sheet's row count.
		/// </summary>
		int CurrentProgress;
		/// <summary>
		/// Messages are always queued, but they are only sent on to listeners when more than one
		/// second has passed since the last flush, and once when ProcessProducts ends.
		/// </summary>
		void UpdateProgress(string message, CommissionImportLog newlog = null) {
			// The total is the current file's row count, or 0 before any sheet has been selected,
			// as during LoadFiles.
			this.QueuedLogs.Enqueue(new ProgressUpdateEventArgs(CurrentImportFile?.RowCount ?? 0, CurrentProgress, message) { Log = newlog });
			if (DateTime.Now.Subtract(this.fLastProgress).TotalSeconds > 1) {
				// From a thread other than the captured context, Send runs the flush there and
				// waits for it; on the context's own thread the flush is called directly.
				if (this.syncContext != null && !(object.ReferenceEquals(this.syncContext, SynchronizationContext.Current))) {
					this.syncContext.Send(this.UpdateProgressObject, null);
				} else {
					this.UpdateProgressObject(null);
				}
			}
		}
		/// <summary>
		/// Stamps the flush time first, then raises ProgressUpdate for each queued message in order
		/// until the queue is empty; row-level messages carry their log object.
		/// </summary>
		void UpdateProgressObject(object e) {
			this.fLastProgress = DateTime.Now;
			while (this.QueuedLogs.Count > 0) {
				var args = this.QueuedLogs.Dequeue();
				this.ProgressUpdate?.Invoke(this, args);
			}
		}

	}

	
}
