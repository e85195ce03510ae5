/*
 * Service types a VendorServiceProduct can have; Mobile, the zero value, is the default.
 */
namespace Expand.Data.Objects
{
    public enum VendorServiceTypeEnum
    {
        Mobile,
        Fixed,
        TID,
        TBB,
        PostPaidMobile,
        ComplexData
    }
}
