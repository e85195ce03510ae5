/*
 * Exercises data upgraders, scheduled tasks and report helpers against a TestDb. The upgrader
 * tests seed old call plans or mobile contracts, run the upgrader on each row in one session and
 * commit. They then check, in a new session, which vendor services, products and commissions were
 * made or shared. The scheduled task test seeds sales of chosen ages so that each dealer lands in
 * a known band. The view union test drives an asynchronous load through PumpedContext, pumped on
 * the test thread, so the test can wait for its completion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Data.Db.ObjectUpgrader;
using Expand.Data.Objects;
using Expand.Data.UserActivityReport;
using Xunit;

namespace Expand.Data.Tests
{
    public class JobTests
    {
        [Fact]
        public void CallPlansBecomeVendorServicesSharingOneProduct()
        {
            using var t = new TestDb();
            DateTime saleDate = new DateTime(2020, 3, 4), created = new DateTime(2019, 1, 2), modified = new DateTime(2019, 5, 6);
            using (var s = t.Db.GetSession())
            {
                var product = new CallPlanProduct(s) { Description = "Fibre 100", PlanType = "Data", Title = "NBN", IsObsolete = true };
                var sale = new Sale(s) { SaleDate = saleDate };
                // Revenue 200, gross profit 40 and multiplier 0.25 feed the commission checked
                // below.
                var a = new CallPlan(s) { Product = product, Sale = sale, TotalRevenue = 200m, RepGrossProfit = 40m, RepGrossProfitMultiplier = 0.25m };
                a.OverrideCreatedBy(7, created);
                a.OverrideModifiedBy(8, modified);
                // Shares the product with the first plan but has its own sale.
                new CallPlan(s) { Product = product, Sale = new Sale(s) { SaleDate = saleDate } };
                new CallPlan(s) { Sale = sale };
                new CallPlan(s) { Product = product };
                s.CommitChanges();
            }
            using (var s = t.Db.GetSession())
            {
                var results = new XPCollection<CallPlan>(s).OrderBy(p => p.ID).Select(p => new CallplanObjectUpgrader().Upgrade(p)).ToList();
                // A plan needs both a Product and a Sale to be upgraded, and the last two each
                // lack one. All four are still marked IsMigrated.
                Assert.Equal(new[] { true, true, false, false }, results);
                s.CommitChanges();
            }
            using (var s = t.Db.GetSession())
            {
                var plans = new XPCollection<CallPlan>(s).OrderBy(p => p.ID).ToList();
                Assert.All(plans, p => Assert.True(p.IsMigrated));
                Assert.Null(plans[2].VendorService);
                Assert.Null(plans[3].VendorService);
                var v = plans[0].VendorService;
                Assert.Same(plans[0].Sale, v.Sale);
                // Both upgraded plans point at the single VendorServiceProduct linked from their
                // CallPlanProduct.
                Assert.Same(plans[1].Product.VendorServiceProduct, plans[1].VendorService.Product);
                Assert.Same(v.Product, plans[1].VendorService.Product);
                var vp = Assert.Single(new XPCollection<VendorServiceProduct>(s));
                // Description gives the Title, PlanType the Category and Title the ProductType;
                // LookupCode is set to "custom".
                Assert.Equal(("Fibre 100", "Data", "NBN", true, "custom"), (vp.Title, vp.Category, vp.ProductType, vp.IsObsolete, vp.LookupCode));
                // 1 + RepGrossProfitMultiplier 0.25 = 1.25, so TotalSaleCommission below is 40 ×
                // 1.25 = 50.
                Assert.Equal(1.25m, v.SaleCommissionMultiplier);
                Assert.True(v.IsManualCommission);
                // The audit fields are copied from the call plan, not set to the time of the
                // upgrade.
                Assert.Equal((7, created, 8, modified), (v.CreatedBy, v.CreatedOn, v.LastModifiedBy, v.LastModifiedOn));
                var c = Assert.Single(v.Commissions);
                Assert.Equal((200m, 40m, saleDate, 200m, 50m), (c.BaseVendorCommission, c.BaseSaleCommission, c.DateExpected, c.TotalVendorCommission, c.TotalSaleCommission));

                // Upgrading again reuses the commission.
                plans[0].TotalRevenue = 300m;
                // A second upgrade after raising TotalRevenue to 300 updates the existing
                // commission in place.
                Assert.True(new CallplanObjectUpgrader().Upgrade(plans[0]));
                s.CommitChanges();
            }
            using (var s = t.Db.GetSession())
            {
                var c = Assert.Single(new XPCollection<VendorServiceCommission>(s), x => x.BaseSaleCommission == 40m);
                Assert.Equal(300m, c.TotalVendorCommission);
                // Still two commissions, one per upgraded plan.
                Assert.Equal(2, new XPCollection<VendorServiceCommission>(s).Count);
            }
        }

        [Fact]
        public void MobileContractsBecomeVendorServicesWithThePlanProductAndCommission()
        {
            using var t = new TestDb();
            var saleDate = new DateTime(2021, 7, 8);
            using (var s = t.Db.GetSession())
            {
                var plan = new MobilePlan(s) { Title = "Plan" };
                var spend = new MobilePlanCallSpend(s) { Title = "Spend" };
                var term24 = new MobilePlanTerm(s) { Title = "24m", Months = 24 };
                var term12 = new MobilePlanTerm(s) { Title = "12m", Months = 12 };
                // Only Plan with Spend for 24m has a commission. The 999 belongs to another plan,
                // so a 12m contract on Plan finds no commission row.
                new MobilePlanCommission(s) { Plan = plan, CallSpend = spend, Term = term24, Amount = 300m };
                new MobilePlanCommission(s) { Plan = new MobilePlan(s) { Title = "Other" }, CallSpend = spend, Term = term12, Amount = 999m };
                var sale = new Sale(s) { SaleDate = saleDate };
                var phone = new MobilePhone(s) { Description = "Phone 1" };
                var (mroRate, mroTerm) = (new MobileMRORate(s), new MobileMROTerm(s));
                new MobileContract(s) { Sale = sale, Plan = plan, PlanCallSpend = spend, PlanTerm = term24, ClientReference = "REF1", Phone = phone, PlanGrossProfit = 60m, MRORate = mroRate, MROTerm = mroTerm, MROPriceEx = 25m };
                new MobileContract(s) { Sale = sale, Plan = plan, PlanCallSpend = spend, PlanTerm = term24, PhoneSerialNumber = "SN2", ClientReference = "REF2", MRORate = mroRate, MROTerm = mroTerm, MROPriceEx = 25m };
                new MobileContract(s) { Sale = sale, Plan = plan, PlanCallSpend = spend, PlanTerm = term12 };
                new MobileContract(s) { Plan = plan, PlanCallSpend = spend, PlanTerm = term24 };
                s.CommitChanges();
            }
            using (var s = t.Db.GetSession())
            {
                var results = new XPCollection<MobileContract>(s).OrderBy(c => c.ID).Select(c => new MobileContractUpgrader().Upgrade(c)).ToList();
                // The last contract has no Sale and is not upgraded.
                Assert.Equal(new[] { true, true, true, false }, results);
                s.CommitChanges();
            }
            using (var s = t.Db.GetSession())
            {
                var contracts = new XPCollection<MobileContract>(s).OrderBy(c => c.ID).ToList();
                Assert.All(contracts, c => Assert.True(c.IsMigrated));
                Assert.Null(contracts[3].VendorService);
                var v = contracts.Take(3).Select(c => c.VendorService).ToList();
                Assert.All(v, x => Assert.Same(contracts[0].Sale, x.Sale));
                // The first contract has no PhoneSerialNumber, so its ClientReference REF1 is
                // taken. The second has SN2 and no Phone, so it gets no device.
                Assert.Equal(("REF1", "Phone 1"), (v[0].ProposedSerialNumber, v[0].ProposedDevice));
                Assert.Equal(("SN2", null), (v[1].ProposedSerialNumber, v[1].ProposedDevice));
                var vp = v[0].Product;
                Assert.Same(vp, v[1].Product);
                // The title joins the plan, spend and term titles with spaces; Term comes from the
                // term's Months.
                Assert.Equal(("Plan Spend 24m", "Plan", 24, VendorServiceTypeEnum.Mobile, true), (vp.Title, vp.Category, vp.Term, vp.ServiceType, vp.IsObsolete));
                Assert.Equal(("Plan Spend 12m", 12), (v[2].Product.Title, v[2].Product.Term));
                var c0 = Assert.Single(v[0].Commissions);
                // The vendor amounts are the plan commission, 300, and the sale amounts are
                // PlanGrossProfit, 60, expected on the SaleDate.
                Assert.Equal((300m, 300m, 60m, 60m, saleDate), (c0.BaseVendorCommission, c0.TotalVendorCommission, c0.BaseSaleCommission, c0.TotalSaleCommission, c0.DateExpected));
                Assert.Equal(0m, Assert.Single(v[2].Commissions).BaseVendorCommission);
                // Both MRO contracts share one MRO product at their price; no empty product is left.
                var products = new XPCollection<VendorServiceProduct>(s).ToList();
                // The 24m product, the 12m product and one MRO product.
                Assert.Equal(3, products.Count);
                var mro = Assert.Single(products, p => p.IsMro);
                // The MRO product takes the contracts' MROPriceEx, 25.
                Assert.Equal((25m, true), (mro.TotalBaseVendorCommission, mro.IsObsolete));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ScheduledTasksSetDealerBandsOncePerDayAndRunNoteReminders()
        {
            using var t = new TestDb();
            var log = new List<string>();
            // The handler and the asserts both lock the list, so an add from a task thread never
            // overlaps a read.
            t.Db.LogInfo += m => { lock (log) log.Add(m); };
            int[] ids;
            using (var s = t.Db.GetSession())
            {
                new DealerBandTemplate(s) { MinimumSales = 2, SaleCommissionMultiplier = 1.1m, VendorCommissionMultiplier = 1.2m };
                new DealerBandTemplate(s) { MinimumSales = 4, SaleCommissionMultiplier = 1.5m, VendorCommissionMultiplier = 1.6m };
                var sold = new SaleStatus(s) { IsSold = true };
                var open = new SaleStatus(s);
                var dealers = new[] { new Dealer(s), new Dealer(s), new Dealer(s) { SaleCommissionMultiplier = 3m, VendorCommissionMultiplier = 3m } };
                void Sales(Dealer d, int n, SaleStatus st, int daysAgo)
                {
                    for (int i = 0; i < n; i++)
                        new Sale(s) { Dealer = d, Status = st, SaleDate = DateTime.Now.AddDays(-daysAgo) };
                }
                // Counting only sold sales newer than about a month: dealer 0 has 4 and gets the
                // 4-sale band. Dealer 1 has 2 (its open ones are ignored) and gets the 2-sale
                // band. Dealer 2 has 1, as its other 3 are 31 days old, and is reset to 1 from 3.
                Sales(dealers[0], 4, sold, 1);
                Sales(dealers[1], 2, sold, 29);
                Sales(dealers[1], 3, open, 1);
                Sales(dealers[2], 1, sold, 1);
                Sales(dealers[2], 3, sold, 31);
                s.CommitChanges();
                ids = dealers.Select(d => d.ID).ToArray();
            }
            var task = new UpdateDealerBandsScheduledTask();
            // Run with Force set, so it runs whatever day it last ran.
            await task.Run(t.Db, true);
            (decimal, decimal)[] Bands()
            {
                using var s = t.Db.GetSession();
                return ids.Select(id => s.GetObjectByKey<Dealer>(id)).Select(d => (d.SaleCommissionMultiplier, d.VendorCommissionMultiplier)).ToArray();
            }
            Assert.Equal(new[] { (1.5m, 1.6m), (1.1m, 1.2m), (1m, 1m) }, Bands());

            // Without Force a second run on the same day does nothing.
            using (var s = t.Db.GetSession())
            {
                s.GetObjectByKey<Dealer>(ids[0]).SaleCommissionMultiplier = 9m;
                s.CommitChanges();
            }
            // Without Force on the same day the task skips, so the 9 written by hand survives.
            await task.Run(t.Db, false);
            Assert.Equal(9m, Bands()[0].Item1);

            await new NoteRemindersScheduledTask().Run(t.Db, true);
            lock (log)
            {
                // The band task logs its run message once, since the skipped run logs nothing.
                Assert.Single(log, "Running UpdateDealerBands Scheduled Task");
                Assert.Contains("Running NoteReminders Scheduled Task", log);
            }
        }

        [Fact]
        public void ReminderReportListsTheUsersDueOpenRemindersEarliestFirst()
        {
            using var t = new TestDb();
            DateTime earlier = DateTime.Now.AddDays(-2), later = DateTime.Now.AddHours(-1);
            int id;
            using (var s = t.Db.GetSession())
            {
                var user = new User(s) { Username = "u1" };
                var other = new User(s) { Username = "u2" };
                // Due notes of this user, plus a future, a done, a reminder-less and another
                // user's note, none of which may appear.
                new Note(s) { User = user, Subject = "Call <Bob>", Description = "a & b", ReminderDue = later };
                new Note(s) { User = user, Subject = "Earlier", ReminderDue = earlier };
                new Note(s) { User = user, Subject = "Future", ReminderDue = DateTime.Now.AddDays(1) };
                new Note(s) { User = user, Subject = "Done", ReminderDue = later, ReminderDone = true };
                new Note(s) { User = user, Subject = "NoReminder" };
                new Note(s) { User = other, Subject = "Other", ReminderDue = later };
                s.CommitChanges();
                id = user.ID;
            }
            using (var s = t.Db.GetSession())
            {
                // The due date is written with Convert.ToString, so in the current culture's
                // format, and then HTML-encoded; lines end with Environment.NewLine.
                string Row(DateTime due, string subject, string description) =>
                    $"<tr>\n<td>{WebUtility.HtmlEncode(Convert.ToString(due))}</td>\n<td>{subject}</td>\n<td>{description}</td>\n</tr>\n".Replace("\n", Environment.NewLine);
                string expected = ("<h1 id='NotesReminderDue'>Notes Reminder Due</h1>\n<table>\n").Replace("\n", Environment.NewLine)
                    + Row(earlier, "Earlier", "") + Row(later, "Call &lt;Bob&gt;", "a &amp; b") + "</table>" + Environment.NewLine;
                Assert.Equal(expected, UserReminderDueReport.GetHTML(s.GetObjectByKey<User>(id)));
            }
        }

        [Fact]
        public void ViewUnionJoinsViewsWithTheSameProperties()
        {
            using var t = new TestDb();
            var due = new DateTime(2022, 1, 2);
            using (var s = t.Db.GetSession())
            {
                foreach (var subject in new[] { "A1", "B1", "A2", "B2" })
                    new Note(s) { Subject = subject, ReminderDue = due };
                s.CommitChanges();
            }
            XPView View(string prefix, params string[] names)
            {
                // A view over notes whose Subject contains prefix, sorted by Subject. ID is added
                // but not fetched.
                var view = t.Db.GetSession().GetView<Note>(new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty("Subject"), new OperandValue(prefix)));
                // "Lower" is fetched but its type does not resolve, so it has no descriptor.
                foreach (var name in names)
                    view.AddProperty(new ViewProperty(name, name == "Lower" ? new FunctionOperator(FunctionOperatorType.Lower, new OperandProperty("Subject")) : new OperandProperty(name)) { Fetch = name != "ID" });
                view.Sorting.Add(new SortProperty(new OperandProperty("Subject"), SortingDirection.Ascending));
                return view;
            }
            using var union = new ExpandViewUnion();
            // The first view fixes the shape, Subject, ID, Lower and ReminderDue, that later views
            // must match.
            union.AddView(View("B", "Subject", "ID", "Lower", "ReminderDue"));
            Assert.Equal("New views property count doesn't match", Assert.Throws<Exception>(() => union.AddView(View("A", "Subject", "ReminderDue"))).Message);
            Assert.Equal("New view contains property not in current view", Assert.Throws<Exception>(() => union.AddView(View("A", "Subject", "ID", "Lower", "Description"))).Message);
            // The same names in another order are also rejected, so the names are compared
            // position by position.
            Assert.Equal("New view contains property not in current view", Assert.Throws<Exception>(() => union.AddView(View("A", "ID", "Subject", "Lower", "ReminderDue"))).Message);
            union.AddView(View("A", "Subject", "ID", "Lower", "ReminderDue"));

            // ID is not fetched and Lower has no descriptor, so only Subject and ReminderDue
            // remain.
            var props = union.GetItemProperties(null);
            Assert.Equal(new[] { ("Subject", typeof(string)), ("ReminderDue", typeof(DateTime)) },
                props.Cast<System.ComponentModel.PropertyDescriptor>().Select(p => (p.Name, p.PropertyType)));

            Exception error = null;
            // Installs a PumpedContext, starts LoadUnion and runs posted callbacks until
            // LoadDataCompleted fires, keeping its Error. The old context and the handler are
            // restored even if the wait fails.
            string[] Load(ExpandViewUnion target)
            {
                var old = SynchronizationContext.Current;
                var context = new PumpedContext();
                bool done = false;
                EventHandler handler = (o, e) => (done, error) = (true, ((System.ComponentModel.AsyncCompletedEventArgs)e).Error);
                target.LoadDataCompleted += handler;
                try
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                    target.LoadUnion();
                    context.RunUntil(() => done);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(old);
                    target.LoadDataCompleted -= handler;
                }
                Assert.All(target, r => Assert.Equal(due, props["ReminderDue"].GetValue(r)));
                return target.Select(r => (string)props["Subject"].GetValue(r)).ToArray();
            }
            // Rows come view by view in the order the views were added, B first, each sorted by
            // Subject.
            Assert.Equal(new[] { "B1", "B2", "A1", "A2" }, Load(union));
            var criteria = new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty("Subject"), new OperandValue("2"));
            // The criteria applies to both views on the next load: only subjects containing 2
            // remain.
            union.Criteria = criteria;
            Assert.Same(criteria, union.Criteria);
            Assert.Equal(new[] { "B2", "A2" }, Load(union));
            // error holds the Error of the last completed load; null here means the second load
            // succeeded.
            Assert.Null(error);

            // A union with no views completes at once; a failed load completes with its error.
            using (var empty = new ExpandViewUnion())
                Assert.Empty(Load(empty));
            // Renaming the table makes the next load fail. It still completes, with no rows and
            // Error set.
            t.Db.GetSession().ExecuteNonQuery("ALTER TABLE tblNote RENAME TO tblNoteGone");
            Assert.Empty(Load(union));
            Assert.NotNull(error);
        }

        [Fact]
        public void LocalisationTableRoundTripsThroughXml()
        {
            var table = new LocalisationInfo();
            // A missing key reads as an empty string.
            Assert.Equal("", table["Missing"]);
            table["Hello"] = "Hallo";
            table["Bye"] = "Tschüß <&>";
            // Setting an existing key replaces its value in place, so Hello stays first after the
            // round trip, with its last value.
            table["Hello"] = "Grüß Gott";
            var back = LocalisationInfo.FromXML(table.GetXML());
            Assert.Equal(new[] { ("Hello", "Grüß Gott"), ("Bye", "Tschüß <&>") }, back.Items.Select(i => (i.Key, i.Value)));
            Assert.Equal("Grüß Gott", back["Hello"]);
            // Both null and empty XML give an empty table instead of failing.
            Assert.Empty(LocalisationInfo.FromXML(null).Items);
            Assert.Empty(LocalisationInfo.FromXML("").Items);
        }

        // A single-threaded context pumped by the test, as a form's UI thread would be.
        sealed class PumpedContext : SynchronizationContext
        {
            /// <summary>
            /// Callbacks posted from any thread wait here until the test thread takes them.
            /// </summary>
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

            /// <summary>
            /// Post only queues the callback; nothing runs until RunUntil takes it on the test
            /// thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

            /// <summary>
            /// done is checked before each callback, so the loop stops as soon as the completion
            /// handler has run.
            /// </summary>
            public void RunUntil(Func<bool> done)
            {
                while (!done())
                {
                    // Waits up to 10000 ms for each callback and fails the test if none arrives,
                    // instead of hanging.
                    Assert.True(queue.TryTake(out var work, 10000), "no callback came");
                    work.Item1(work.Item2);
                }
            }
        }
    }
}
