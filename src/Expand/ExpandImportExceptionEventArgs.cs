/*
 * Pairs an import exception with a message for handlers; both properties remain settable
 * afterwards.
 */
namespace Expand
{
    public class ExpandImportExceptionEventArgs
    {
        public System.Exception Exception { get; set; }
        public string Message { get; set; }

        public ExpandImportExceptionEventArgs(System.Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }
    }
}
