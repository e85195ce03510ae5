/*
 * Persists in tblVendorServiceProductDescriptor the record a VendorServiceProduct links to by
 * ProductCode: a description, titles for five data fields, an active period and payment percents.
 * Dated payment percents are stored as text in PaymentPercentsData. PaymentPercents parses that
 * text once, on first access, into a collection that rewrites the text after every insert, so
 * adding an entry updates the persisted column. PaymentWholePercent picks the percent in force
 * today from that list, falling back to PaymentWholePercentLegacy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    [Persistent("tblVendorServiceProductDescriptor")]
    public class VendorServiceProductDescriptor : BaseObject
    {
        public VendorServiceProductDescriptor(Session session) : base(session)
        {
        }

        string fProductCode;
        public string ProductCode { get { return fProductCode; } set { SetPropertyValue(nameof(ProductCode), ref fProductCode, value); } }
        string fLookupCode;
        public string LookupCode { get { return fLookupCode; } set { SetPropertyValue(nameof(LookupCode), ref fLookupCode, value); } }
        string fDescription;
        public string Description { get { return fDescription; } set { SetPropertyValue(nameof(Description), ref fDescription, value); } }
        string fData1Title;
        public string Data1Title { get { return fData1Title; } set { SetPropertyValue(nameof(Data1Title), ref fData1Title, value); } }
        string fData2Title;
        public string Data2Title { get { return fData2Title; } set { SetPropertyValue(nameof(Data2Title), ref fData2Title, value); } }
        string fData3Title;
        public string Data3Title { get { return fData3Title; } set { SetPropertyValue(nameof(Data3Title), ref fData3Title, value); } }
        string fData4Title;
        public string Data4Title { get { return fData4Title; } set { SetPropertyValue(nameof(Data4Title), ref fData4Title, value); } }
        string fData5Title;
        public string Data5Title { get { return fData5Title; } set { SetPropertyValue(nameof(Data5Title), ref fData5Title, value); } }
        bool fIsObsolete;
        public bool IsObsolete { get { return fIsObsolete; } set { SetPropertyValue(nameof(IsObsolete), ref fIsObsolete, value); } }
        DateTime? fStartDate;
        public DateTime? StartDate { get { return fStartDate; } set { SetPropertyValue(nameof(StartDate), ref fStartDate, value); } }
        DateTime? fEndDate;
        public DateTime? EndDate { get { return fEndDate; } set { SetPropertyValue(nameof(EndDate), ref fEndDate, value); } }
        int fPaymentWholePercentLegacy;
        public int PaymentWholePercentLegacy { get { return fPaymentWholePercentLegacy; } set { SetPropertyValue(nameof(PaymentWholePercentLegacy), ref fPaymentWholePercentLegacy, value); } }
        string fPaymentPercentsData;
        public string PaymentPercentsData { get { return fPaymentPercentsData; } set { SetPropertyValue(nameof(PaymentPercentsData), ref fPaymentPercentsData, value); } }

        PaymentPercentCollection fPaymentPercents;
        // Kept in PaymentPercentsData, one "yyyy-MM-dd|percent|lookupCode" per line.
        public Collection<VendorServiceProductDescriptorPaymentPercent> PaymentPercents => fPaymentPercents ??= new PaymentPercentCollection(this);

        // The percent of the latest payment percent that has started, else the legacy percent.
        public int PaymentWholePercent()
        {
            // Only entries whose StartDate is on or before today count, and the latest start wins.
            // OrderBy is stable, so among equal starts the entry added later wins. Example:
            // entries of 10 from last month, 12 from last week and 15 from next month give 12.
            VendorServiceProductDescriptorPaymentPercent current = PaymentPercents.Where(p => p.StartDate <= DateTime.Today).OrderBy(p => p.StartDate).LastOrDefault();
            return current?.Percent ?? PaymentWholePercentLegacy;
        }

        // Writes each added percent back to PaymentPercentsData, so that the descriptor is saved with it.
        class PaymentPercentCollection : Collection<VendorServiceProductDescriptorPaymentPercent>
        {
            readonly VendorServiceProductDescriptor owner;

            /// <summary>
            /// The base list is parsed from the owner's text before the collection exists. Loading
            /// therefore bypasses InsertItem and does not rewrite the text.
            /// </summary>
            public PaymentPercentCollection(VendorServiceProductDescriptor owner) : base(Parse(owner.PaymentPercentsData))
            {
                this.owner = owner;
            }

            static List<VendorServiceProductDescriptorPaymentPercent> Parse(string data)
            {
                // The text is split into lines on '\n', dropping empty ones, and each line into at
                // most three parts, so a lookup code may contain '|': "...|15|A|B" gives percent
                // 15 and code "A|B". A line with fewer than three parts, a date not in yyyy-MM-dd
                // or a non-integer percent throws, and the collection is not built.
                return (data ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('|', 3))
                    .Select(p => new VendorServiceProductDescriptorPaymentPercent(DateTime.ParseExact(p[0], "yyyy-MM-dd", CultureInfo.InvariantCulture), int.Parse(p[1], CultureInfo.InvariantCulture), p[2]))
                    .ToList();
            }

            void Store()
            {
                // Writes every entry in list order, in the format Parse reads, so the text
                // round-trips; an empty list gives an empty string.
                owner.PaymentPercentsData = string.Join("\n", this.Select(p => p.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "|" + p.Percent.ToString(CultureInfo.InvariantCulture) + "|" + p.LookupCode));
            }

            protected override void InsertItem(int index, VendorServiceProductDescriptorPaymentPercent item)
            {
                // The item is inserted first so that Store writes it along with the rest. Add also
                // goes through this method.
                base.InsertItem(index, item);
                Store();
            }
        }
    }
}
