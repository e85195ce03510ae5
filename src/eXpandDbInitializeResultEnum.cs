/*
 * Three result values; OK is the zero value, so a default result reads as OK.
 */
namespace Expand.Data
{
    public enum eXpandDbInitializeResultEnum
    {
        OK,
        DbUpgradeRequired,
        BadValue
    }
}
