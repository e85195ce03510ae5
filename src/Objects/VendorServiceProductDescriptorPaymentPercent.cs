using System;

namespace Expand.Data.Objects
{
    // A payment percent of a descriptor from a start date, for one lookup code (not persistent).
    public class VendorServiceProductDescriptorPaymentPercent
    {
        public VendorServiceProductDescriptorPaymentPercent(DateTime startDate, int percent, string lookupCode)
        {
            StartDate = startDate;
            Percent = percent;
            LookupCode = lookupCode;
        }

        public DateTime StartDate { get; }
        public int Percent { get; }
        public string LookupCode { get; }
    }
}
