/*
 * Moves a legacy call plan onto the vendor-service model. It makes sure the plan's product has a
 * VendorServiceProduct. It then finds or creates the VendorService for the plan's sale and fills
 * that service's first commission from the plan's revenue and rep profit figures. Upgrade returns
 * false when the plan lacks a product or a sale, leaving the plan only marked migrated with
 * auditing off.
 */
namespace Expand.Data.Db.ObjectUpgrader
{
    using Expand.Data.Objects;

    public class CallplanObjectUpgrader : IObjectUpgrader<CallPlan>
    {
        public bool Upgrade(CallPlan obj)
        {
            // Auditing is turned off on the plan, its product and sale, and on any new service or
            // commission before they change. The plan is flagged migrated up front, so even the
            // early false return leaves it flagged.
            obj.IsAuditing = false;
            obj.IsMigrated = true;

            if (obj.Product == null || obj.Sale == null)
            {
                obj.IsMigrated = true;
                return false;
            }

            var pr = obj.Product as CallPlanProduct;

            pr.IsAuditing = false;

            // An existing link is kept as it is. Otherwise a new product is built, with the old
            // Description becoming Title and the old Title becoming ProductType, and the old
            // creator and modifier stamps carried over.
            if (pr.VendorServiceProduct == null)
            {
                var newP = new VendorServiceProduct(obj.Session);
                newP.Title = pr.Description;
                newP.Category = pr.PlanType;
                newP.ProductType = pr.Title;
                newP.IsObsolete = pr.IsObsolete;
                newP.LookupCode = "custom";
                newP.OverrideCreatedBy(pr.CreatedBy, pr.CreatedOn);
                newP.OverrideModifiedBy(pr.LastModifiedBy, pr.LastModifiedOn);

                pr.VendorServiceProduct = newP;
            }


            var s = obj.Sale;
            s.IsAuditing = false;

            var v = obj.VendorService;
            if (v==null)
            {
                v = new VendorService(obj.Session);
                v.IsAuditing = false;
                v.Product = pr.VendorServiceProduct;
                v.Sale = obj.Sale;                
            }
            // Example: a RepGrossProfitMultiplier of 0.25 gives a multiplier of 1.25. This is set
            // on existing services too.
            v.SaleCommissionMultiplier = 1.0M + obj.RepGrossProfitMultiplier;

            v.IsManualCommission = true;

            VendorServiceCommission newCommission;
            // Only the first existing commission is reused and overwritten; any further
            // commissions are left as they are.
            if (v.Commissions.Count>0)
            {
                newCommission = v.Commissions[0];
            }
            else
            {
                newCommission = new VendorServiceCommission(obj.Session);
                newCommission.IsAuditing = false;
                v.Commissions.Add(newCommission);
            }
            newCommission.VendorCommissionMultiplier = 1.0M;
            newCommission.BaseVendorCommission = obj.TotalRevenue;
            newCommission.BaseSaleCommission = obj.RepGrossProfit;
            newCommission.DateExpected = s.SaleDate;
            newCommission.UpdateCommissions(false);

            // The service takes the call plan's creator and modifier stamps, whether it was new or
            // already existed.
            v.OverrideCreatedBy(obj.CreatedBy, obj.CreatedOn);
            v.OverrideModifiedBy(obj.LastModifiedBy, obj.LastModifiedOn);

            obj.VendorService = v;

            return true;
        }
    }

}
