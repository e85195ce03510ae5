// Stand-in for the DevExpress Data library (outside code not served here): the threading-check flag the importers toggle.
namespace DevExpress.Data
{
    public static class CurrencyDataController
    {
        public static bool DisableThreadingProblemsDetection { get; set; }
    }
}
