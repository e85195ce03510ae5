/*
 * Carries one progress update: the total count, the current position and either a message or a row
 * log.
 */
namespace Expand.Data.Importer
{
    public class ProgressUpdateEventArgs
    {
        public ProgressUpdateEventArgs(int totalProducts, int currentProgress, string Message)
        {
            TotalProducts = totalProducts;
            CurrentProgress = currentProgress;
            this.Message = Message;
        }

        /// <summary>
        /// The importer uses the message constructor and attaches its log through the Log
        /// initializer instead.
        /// </summary>
        public ProgressUpdateEventArgs(int totalProducts, int currentProgress, ImportLog Log)
        {
            TotalProducts = totalProducts;
            CurrentProgress = currentProgress;
            this.Log = Log;
        }


        public int CurrentProgress { get; set; }
        /// <summary>
        /// Holds the invoice importer's row count, even though it is named for products.
        /// </summary>
        public int TotalProducts { get; set; }
        public string Message { get; set; } = null;
        public ImportLog Log { get; set; } = null;
    }


}
