/*
 * Loads a spreadsheet workbook into an ImportFile and reports its progress and load errors to
 * subscribers through events. LoadFiles must succeed before FilesLoaded reads true. Progress
 * events are sent back to the synchronization context captured when the importer was built, so
 * handlers on that thread can update bound state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Spreadsheet;
namespace Expand.Data.Importer
{
	public class ExpandDPTImporter : System.ComponentModel.INotifyPropertyChanged
	{
		public event ImportExceptionEventHandler ExceptionOccurred;

		private ExpandSession Session;

		public ImportFile DPT = new ImportFile();

		private bool fCancelImport;
		private int CurrentProgress;
		private bool fFilesLoaded;
		private SynchronizationContext syncContext;

		public ExpandDPTImporter(ExpandSession Session)
		{
			this.Session = Session;
			// Captured here so that work started through Task.Run can post progress back to the
			// constructing thread; it is null when no context exists.
			syncContext = SynchronizationContext.Current;
		}

		public bool LoadFiles(string dptFilePath)
		{
			try
			{
				UpdateProgress("Loading invoice file " + dptFilePath + "...");
				DPT.Book.LoadDocument(dptFilePath);
                DPT.SheetIndex = 2;
                DPT.ResetRowCount();
            }
			catch (Exception e)
			{
				// The exception goes to subscribers instead of being rethrown, and FilesLoaded
				// keeps its previous value.
				ExceptionOccurred?.Invoke(this, new ExpandImportExceptionEventArgs(e, "Cannot load Commission Workbook located at " + dptFilePath));

				return false;
			}

			fFilesLoaded = true;
			OnChanged("FilesLoaded");

			CurrentProgress = 0;
			// RowCount is read after ResetRowCount, so the count comes from the newly selected
			// sheet.
			UpdateProgress(string.Format("Files Loaded, {0} invoice lines to process", DPT.RowCount));

			return true;
		}

		private void OnChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public bool CancelImport
		{
			get { return fCancelImport; }
			set
			{
				// Assigning the current value raises no PropertyChanged.
				if (fCancelImport == value)
					return;
				fCancelImport = value;
				OnChanged("CancelImport");
			}
		}

		public Task ProcessImportAsync()
		{
			// The work runs on a thread-pool thread, which makes the context check in
			// UpdateProgress matter.
			return Task.Run(() => ProcessImport());
		}

		public void ProcessImport()          
		{
		}

		public bool FilesLoaded
		{
			get { return fFilesLoaded; }
		}

		private void UpdateProgress(string message, ImportLogTelstraInvoice newlog = null)
		{
			var data = new ProgressUpdateEventArgs(DPT?.RowCount ?? 0, CurrentProgress, message) { Log = newlog };
			// Events are posted asynchronously only when a context was captured and the caller is
			// on a different one; otherwise the handler runs synchronously on the current thread.
			if (syncContext != null && syncContext != SynchronizationContext.Current)
				syncContext.Post(UpdateProgressObject, data);
			else
				UpdateProgressObject(data);
		}

		private void UpdateProgressObject(object e)
		{
			ProgressUpdate?.Invoke(this, (ProgressUpdateEventArgs)e);
		}

		public event ProgressUpdateEventHandler ProgressUpdate;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}
}
