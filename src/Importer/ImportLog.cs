/*
 * Gives each import row an observable record of its file, line, import state and error, with
 * subclasses adding the fields for a commission import and for an invoice import. Every setter
 * raises PropertyChanged only when the value actually changes, treating null and an empty string
 * as equal. Notifications are delivered on the SynchronizationContext passed to the constructor,
 * so a bound UI can watch a log that a worker thread fills in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Expand.Data.Importer
{
    public class ImportLog : INotifyPropertyChanged
    {
        protected readonly SynchronizationContext syncContext;

        public ImportLog(SynchronizationContext context)
        {
            syncContext = context;
        }

        string fFileName;
        public string FileName
        {
            get { return fFileName; }
            set
            {
                // Because null and "" compare equal here, changing the value between them raises
                // no notification.
                if ((fFileName ?? "") == (value ?? "")) return;
                fFileName = value;
                OnChanged();
            }
        }

        int fLine;
        public int Line
        {
            get { return fLine; }
            set
            {
                if (fLine == value) return;
                fLine = value;
                OnChanged();
            }
        }

        bool fImported;
        public bool Imported
        {
            get { return fImported; }
            set
            {
                if (fImported == value) return;
                fImported = value;
                OnChanged();
            }
        }

        string fErrorDescription;
        public string ErrorDescription
        {
            get { return fErrorDescription; }
            set
            {
                if ((fErrorDescription ?? "") == (value ?? "")) return;
                fErrorDescription = value;
                OnChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. From another thread, Send blocks
        /// the caller until the handlers have run on the stored context; with no context, or on the
        /// same thread, handlers run inline.
        /// </summary>
        protected void OnChanged([CallerMemberName] string propertyName = "")
        {
            if (syncContext != null && SynchronizationContext.Current != syncContext)
                syncContext.Send(o => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs((string)o)), propertyName);
            else
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Adds product-level fields to the base log, using the same change-only notification.
    /// </summary>
    public class CommissionImportLog : ImportLog
    {
        public CommissionImportLog(SynchronizationContext context) : base(context)
        {
        }

        string fProduct;
        public string Product
        {
            get { return fProduct; }
            set
            {
                if ((fProduct ?? "") == (value ?? "")) return;
                fProduct = value;
                OnChanged();
            }
        }

        string fProductType;
        public string ProductType
        {
            get { return fProductType; }
            set
            {
                if ((fProductType ?? "") == (value ?? "")) return;
                fProductType = value;
                OnChanged();
            }
        }

        bool fIsNewProduct;
        public bool IsNewProduct
        {
            get { return fIsNewProduct; }
            set
            {
                if (fIsNewProduct == value) return;
                fIsNewProduct = value;
                OnChanged();
            }
        }

        bool fIsObsoletedProduct;
        public bool IsObsoletedProduct
        {
            get { return fIsObsoletedProduct; }
            set
            {
                if (fIsObsoletedProduct == value) return;
                fIsObsoletedProduct = value;
                OnChanged();
            }
        }

        bool fIsNewlyObsoletedProduct;
        public bool IsNewlyObsoletedProduct
        {
            get { return fIsNewlyObsoletedProduct; }
            set
            {
                if (fIsNewlyObsoletedProduct == value) return;
                fIsNewlyObsoletedProduct = value;
                OnChanged();
            }
        }



    }

    /// <summary>
    /// The per-row log that the invoice importer creates. The importer fills in Line,
    /// ErrorDescription, IsNewItem, Product, Customer and Imported as a row is processed.
    /// </summary>
    public class ImportLogTelstraInvoice : ImportLog
    {
        public ImportLogTelstraInvoice(SynchronizationContext context) : base(context)
        {
        }

        bool fIsCommissionFound;
        public bool IsCommissionFound
        {
            get { return fIsCommissionFound; }
            set
            {
                if (fIsCommissionFound == value) return;
                fIsCommissionFound = value;
                OnChanged();
            }
        }

        bool fIsClientFound;
        public bool IsClientFound
        {
            get { return fIsClientFound; }
            set
            {
                if (fIsClientFound == value) return;
                fIsClientFound = value;
                OnChanged();
            }
        }

        int fSaleFile;
        public int SaleFile
        {
            get { return fSaleFile; }
            set
            {
                if (fSaleFile == value) return;
                fSaleFile = value;
                OnChanged();
            }
        }

        string fProduct;
        public string Product
        {
            get { return fProduct; }
            set
            {
                if ((fProduct ?? "") == (value ?? "")) return;
                fProduct = value;
                OnChanged();
            }
        }

        string fCustomer;
        public string Customer
        {
            get { return fCustomer; }
            set
            {
                if ((fCustomer ?? "") == (value ?? "")) return;
                fCustomer = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Set to true when no existing payment is found for the row and a new one is created.
        /// </summary>
        bool fIsNewItem = false;
        public bool IsNewItem
        {
            get { return fIsNewItem; }
            set
            {
                if (fIsNewItem == value) return;
                fIsNewItem = value;
                OnChanged();
            }
        }

        bool fFoundCommission;
        public bool FoundCommission
        {
            get { return fFoundCommission; }
            set
            {
                if (fFoundCommission == value) return;
                fFoundCommission = value;
                OnChanged();
            }
        }

        int fNumberServicesFound;
        public int NumberServicesFound
        {
            get { return fNumberServicesFound; }
            set
            {
                if (fNumberServicesFound == value) return;
                fNumberServicesFound = value;
                OnChanged();
            }
        }



    }
}
