/*
 * Moves a mobile contract onto the vendor-service model. When plan, call spend and term are all
 * set, it looks up the matching MobilePlanCommission and finds or creates a product titled from
 * those three titles. With an MRO rate and term it also finds or creates an MRO product keyed by
 * price. It then finds or creates the contract's VendorService, copies device details onto it and
 * fills its first commission. It returns false only when the contract has no sale.
 */
namespace Expand.Data.Db.ObjectUpgrader
{
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using System;
    using System.Linq;
    using Expand.Data.Objects;
    using Expand.Extensions;

    public class MobileContractUpgrader : IObjectUpgrader<MobileContract>
    {
        public bool Upgrade(MobileContract obj)
        {
            obj.IsAuditing = false;
            obj.IsMigrated = true;

            MobilePlanCommission comm = null;

            var s = obj.Sale;
            // By this point the contract is already marked migrated with auditing off, even though
            // the upgrade stops here.
            if (s == null)
                return false;

            VendorServiceProduct vp = null;

            if (obj.PlanCallSpend != null && obj.PlanTerm != null && obj.Plan != null)
            {
                // The three conditions are joined with AND, the GroupOperator default, so a
                // commission must match plan, call spend and term together. If none matches, comm
                // stays null.
                CriteriaOperator op = new GroupOperator(
                    new BinaryOperator(MobilePlanCommission.Fields.CallSpend.PropertyName, obj.PlanCallSpend),
                    new BinaryOperator(MobilePlanCommission.Fields.Plan.PropertyName, obj.Plan),
                    new BinaryOperator(MobilePlanCommission.Fields.Term.PropertyName, obj.PlanTerm));


                comm = obj.Session.FindObject<MobilePlanCommission>(op);

                // Example: titles "Business", "50" and "24 Months" give "Business 50 24 Months".
                // That string is both the lookup key and the new product's title.
                var desc = String.Concat(obj.Plan.Title, " ", obj.PlanCallSpend.Title, " ", obj.PlanTerm.Title);
                vp = obj.Session.FindObject<VendorServiceProduct>(VendorServiceProduct.Fields.Title == desc);
                if (vp == null)
                {
                    // A product made here is typed as mobile and marked obsolete, with the plan
                    // title as its category and the term in months.
                    vp = new VendorServiceProduct(obj.Session);
                    vp.IsAuditing = false;
                    vp.Title = desc;
                    vp.Category = obj.Plan.Title;
                    vp.Term = obj.PlanTerm.Months;
                    vp.ServiceType = VendorServiceTypeEnum.Mobile;
                    vp.IsObsolete = true;
                }
            }

            if (obj.MRORate != null && obj.MROTerm != null)
            {
                // The match needs IsMro true and a TotalBaseVendorCommission equal to MROPriceEx.
                // MRORate and MROTerm only decide whether the lookup runs.
                CriteriaOperator op = new BinaryOperator(VendorServiceProduct.Fields.IsMro.PropertyName, true.ToOperandValue());

                op = op.AddWith(new BinaryOperator(VendorServiceProduct.Fields.TotalBaseVendorCommission.PropertyName, obj.MROPriceEx.ToOperandValue()));

                var mroProduct = obj.Session.FindObject<VendorServiceProduct>(op);
                // A missing MRO product is created with the looked-up values, so the next contract
                // at this price finds it.
                if (mroProduct == null)
                {
                    mroProduct = new VendorServiceProduct(obj.Session);
                    mroProduct.IsAuditing = false;
                    mroProduct.IsMro = true;
                    mroProduct.TotalBaseVendorCommission = obj.MROPriceEx;
                    mroProduct.ServiceType = VendorServiceTypeEnum.Mobile;
                    mroProduct.IsObsolete = true;
                }
            }




            // If any plan field was missing, vp is still null here, so a newly made service gets
            // no product.
            var vs = obj.VendorService;

            if (vs == null)
            {
                vs = new VendorService(obj.Session);
                vs.IsAuditing = false;
                vs.Product = vp;
                vs.Sale = obj.Sale;
                vs.Quantity = 1;
            }

            vs.IsManualCommission = true;

            // The serial falls back to ClientReference when the phone serial is null or empty. The
            // device stays null when the contract has no phone.
            vs.ProposedSerialNumber = obj.PhoneSerialNumber;
            if (string.IsNullOrEmpty(vs.ProposedSerialNumber))
                vs.ProposedSerialNumber = obj.ClientReference;
            vs.ProposedDevice = obj.Phone?.Description;

            s.IsAuditing = false;
            // The sale is reassigned even on an existing service, tying it to this contract's
            // sale.
            vs.Sale = s;

            VendorServiceCommission newCommission;

            // Only the first existing commission is reused and overwritten.
            if (vs.Commissions.Count > 0)
            {
                newCommission = vs.Commissions[0];
            }
            else
            {
                newCommission = new VendorServiceCommission(obj.Session);
                newCommission.IsAuditing = false;
                vs.Commissions.Add(newCommission);
            }

            newCommission.DateExpected = s.SaleDate;
            // With no matching plan commission, which includes the case of missing plan fields,
            // the vendor base is 0. Unlike the call plan upgrade, this path does not set the
            // service's SaleCommissionMultiplier.
            newCommission.BaseVendorCommission = comm?.Amount ?? 0;
            newCommission.VendorCommissionMultiplier = 1.0M;
            newCommission.BaseSaleCommission = obj.PlanGrossProfit;
            newCommission.UpdateCommissions(false);

            // The service takes the contract's creator and modifier stamps, whether it was new or
            // already existed.
            vs.OverrideCreatedBy(obj.CreatedBy, obj.CreatedOn);
            vs.OverrideModifiedBy(obj.LastModifiedBy, obj.LastModifiedOn);

            obj.VendorService = vs;


            return true;
        }
    }
}
