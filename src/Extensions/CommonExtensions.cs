/*
 * Small extension helpers for XPO criteria, exception messages and streams, plus three getters for
 * the vendor service products with fixed lookup codes. The three getters share one private helper
 * that searches the unit of work by LookupCode and, when nothing is found, builds a new product in
 * that same unit of work. Nothing here commits, so a created product is stored only by the
 * caller's commit.
 */
using System;
using System.IO;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Wraps any value, null included, as a constant operand for criteria.
        /// </summary>
        public static OperandValue ToOperandValue(this object value)
        {
            return new OperandValue(value);
        }

        /// <summary>
        /// The message followed by the messages of all inner exceptions.
        /// </summary>
        public static string ToFullMessage(this Exception ex)
        {
            string message = ex.Message;
            // Walks the inner chain to its end, so A wrapping B wrapping C gives "A -> B -> C"; an
            // exception with no inner exception gives its own message alone.
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                message += " -> " + inner.Message;
            }
            return message;
        }

        public static MemoryStream AsStream(this string text)
        {
            // The bytes are UTF-8 with no byte-order mark, and the new stream starts at position
            // 0, ready to read.
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        public static SortProperty ToSortProperty(this OperandProperty property)
        {
            // Always ascending; callers needing descending order build their own SortProperty.
            return new SortProperty(property, SortingDirection.Ascending);
        }

        /// <summary>
        /// ANDs other onto criteria; a null criteria gives other. The flag does not change the result.
        /// </summary>
        public static CriteriaOperator AddWith(this CriteriaOperator criteria, CriteriaOperator other, bool flag = false)
        {
            // With criteria null the result is other unchanged, which may itself be null;
            // otherwise both parts must hold.
            if (criteria is null)
                return other;
            return criteria & other;
        }

        public static bool EqualsPlusMinus(this decimal value, decimal target, decimal tolerance)
        {
            // The bound is inclusive: 10.05 against 10.00 with tolerance 0.05 gives true, and
            // 10.06 gives false.
            return Math.Abs(value - target) <= tolerance;
        }

        public static VendorServiceProduct GetTBSPTInstallVendorServiceProduct(this UnitOfWork uow)
        {
            // Each of the three getters uses the same lookup-or-create path; only the lookup code
            // and the title used on creation differ.
            return GetVendorServiceProduct(uow, "TBSPT-INSTALL", "TBSPT Installation");
        }

        public static VendorServiceProduct GetTBSPTOemVendorServiceProduct(this UnitOfWork uow)
        {
            return GetVendorServiceProduct(uow, "TBSPT-OEM", "TBSPT OEM");
        }

        public static VendorServiceProduct GetTBSPTSaleVendorServiceProduct(this UnitOfWork uow)
        {
            return GetVendorServiceProduct(uow, "TBSPT-SALE", "TBSPT Sale Commission");
        }

        /// <summary>
        /// The product with this lookup code, created (not committed) when missing.
        /// </summary>
        static VendorServiceProduct GetVendorServiceProduct(UnitOfWork uow, string lookupCode, string title)
        {
            // The match is on LookupCode alone, so an existing product keeps its own title even if
            // it differs from the one passed in.
            var product = uow.FindObject<VendorServiceProduct>(new BinaryOperator(nameof(VendorServiceProduct.LookupCode), lookupCode));
            if (product == null)
            {
                // Created in the caller's unit of work so it is saved by that unit's commit.
                product = new VendorServiceProduct(uow);
                product.LookupCode = lookupCode;
                product.Title = title;
            }
            return product;
        }
    }
}
