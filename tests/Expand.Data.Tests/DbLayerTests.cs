/*
 * Drives DbLayer against a throwaway TestDb to check database creation, version checks, the
 * upgrade queue, one data-moving upgrade step and the user stamping of sessions. Each test opens a
 * TestDb, and the TestDb is disposed when the test ends. Most tests then rewrite DBVersion in the
 * Settings row through SetVersion. They then open a fresh DbLayer on the same connection string,
 * so that Initialize reads the changed version. The upgrade tests expect UpgradeDb to throw on
 * this database. They then inspect the PreCommands and Commands lists it queued and confirm the
 * stored version was left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using Expand.Data.Db;
using Expand.Data.Objects;
using Xunit;

namespace Expand.Data.Tests
{
    public class DbLayerTests
    {
        /// <summary>
        /// With null criteria, FindObject returns the first Settings object; the tests treat
        /// Settings as a single row.
        /// </summary>
        static Settings ReadSettings(DbLayer db)
        {
            return db.GetSession().FindObject<Settings>(null);
        }

        /// <summary>
        /// Writes the version into the stored Settings row and commits, so a DbLayer opened
        /// afterwards on the same connection string sees it on Initialize.
        /// </summary>
        static void SetVersion(DbLayer db, int version)
        {
            using (var session = db.GetSession())
            {
                session.FindObject<Settings>(null).DBVersion = version;
                session.CommitChanges();
            }
        }

        [Fact]
        public void NewDatabaseIsCreatedAtTheApplicationVersionAndOpensAgain()
        {
            // Built with initialize: false, so the Initialize call below is the first one on this
            // database and must bring it up itself.
            using (var test = new TestDb(initialize: false))
            {
                var log = new List<string>();
                test.Db.LogInfo += log.Add;
                Assert.Equal(eXpandDbInitializeResultEnum.OK, test.Db.Initialize());
                // Initialize also loads the scheduled tasks and reports them through LogInfo; the
                // test expects two.
                Assert.Contains("Loaded 2 scheduled tasks and started timer", log);
                var settings = ReadSettings(test.Db);
                Assert.Equal(1, settings.ID);
                // A new database gets the application version in both DBVersion and DBBetaVersion,
                // so an immediate reopen finds nothing to upgrade.
                Assert.Equal(190108, settings.DBVersion);
                Assert.Equal(190108, settings.DBBetaVersion);
                // Initialize must also have wired DataModule.OnCreateSession: a session it makes
                // for user 5 reaches the same data.
                Assert.NotNull(DataModule.OnCreateSession(5).FindObject<Settings>(null));

                // A second DbLayer on the same connection string must open the existing database
                // without reporting an upgrade.
                using (var again = new DbLayer(test.ConnectionString))
                {
                    var log2 = new List<string>();
                    again.LogInfo += log2.Add;
                    Assert.Equal(eXpandDbInitializeResultEnum.OK, again.Initialize());
                    Assert.DoesNotContain("Upgrade Required", log2);
                }
            }
        }

        [Fact]
        public void OlderOrMissingVersionIsReported()
        {
            using (var test = new TestDb())
            {
                // 180304 is below the application version, so Initialize answers DbUpgradeRequired
                // instead of OK.
                SetVersion(test.Db, 180304);
                using (var older = new DbLayer(test.ConnectionString))
                    Assert.Equal(eXpandDbInitializeResultEnum.DbUpgradeRequired, older.Initialize());

                // A stored version of 0 is treated as a bad value rather than as an old version.
                SetVersion(test.Db, 0);
                using (var none = new DbLayer(test.ConnectionString))
                {
                    Assert.Equal(eXpandDbInitializeResultEnum.BadValue, none.Initialize());
                    Assert.Equal(", error: ", none.LastError);
                }
            }
        }

        [Fact]
        public void UpgradeRunsOnlyNewerStepsAndStampsTheVersionOnlyWhenAllSucceed()
        {
            using (var test = new TestDb())
            {
                // On a database already at the application version, UpgradeDb succeeds with both
                // queues empty and keeps the version.
                Assert.True(test.Db.UpgradeDb());
                Assert.Empty(test.Db.PreCommands.Concat(test.Db.Commands));
                Assert.Equal(190108, ReadSettings(test.Db).DBVersion);

                SetVersion(test.Db, 190107);
                using (var db = new DbLayer(test.ConnectionString))
                {
                    var log = new List<string>();
                    db.LogInfo += log.Add;
                    Assert.Equal(eXpandDbInitializeResultEnum.DbUpgradeRequired, db.Initialize());
                    // UpgradeDb throws here, but the queue it built can still be read: every step
                    // carries build 190108, the only build newer than 190107.
                    Assert.ThrowsAny<Exception>(() => db.UpgradeDb());
                    Assert.All(db.PreCommands.Concat(db.Commands), c => Assert.Equal(190108, c.Build));
                    // The first "Executing" log line shows which step ran first, the table rename
                    // sent through NQ.
                    Assert.StartsWith("Executing NQ: exec sp_rename 'tblDealerBandAssignmentTemplate'", log.First(l => l.StartsWith("Executing")));
                }
                // The upgrade failed part way, so the stored version stays at 190107.
                Assert.Equal(190107, ReadSettings(test.Db).DBVersion);

                // Every version class registers its steps for a database older than all of them.
                SetVersion(test.Db, 100000);
                using (var db = new DbLayer(test.ConnectionString))
                {
                    db.Initialize();
                    Assert.ThrowsAny<Exception>(() => db.UpgradeDb());
                    var builds = db.PreCommands.Concat(db.Commands).Select(c => c.Build).ToList();
                    // Each listed build must have queued at least one step; steps of other builds
                    // may also appear.
                    Assert.Subset(builds.ToHashSet(), new HashSet<int> { 110300, 160301, 160314, 180101, 180201, 180303, 180305, 190108 });
                }
                Assert.Equal(100000, ReadSettings(test.Db).DBVersion);

                // A step hands its failure to its own handler; the duplicate check reads the
                // table's own id column.
                using (var uow = test.Db.GetSession())
                {
                    var handled = new List<Exception>();
                    // tolerate records the exception and returns true. Both commands below fail on
                    // the column Gone, and they must pass their failure to this handler instead of
                    // throwing.
                    Func<Exception, bool> tolerate = ex => { handled.Add(ex); return true; };
                    new DbDropColumnCommand("tblUser", "Gone", tolerate).ExecuteCommand(uow, test.Db);
                    new DbAlterColumnDataTypeCommand("tblUser", "Gone", "INT", tolerate).ExecuteCommand(uow, test.Db);
                    Assert.Equal(2, handled.Count);
                    // tblkCodes has CodeID and no ID column, with distinct codes, so the duplicate
                    // check must query by the column it was given.
                    uow.ExecuteNonQuery("CREATE TABLE tblkCodes ([CodeID] INT, [Code] NVARCHAR(10)); INSERT INTO tblkCodes VALUES (1, 'A'), (2, 'B')");
                    new DbDuplicateIndexCommand("tblkCodes", "CodeID", "Code").ExecuteCommand(uow, test.Db);
                }
            }
        }

        [Fact]
        public void Upgrade180201TurnsTbsMaterialLinesIntoVendorServices()
        {
            using (var test = new TestDb())
            {
                int soldId, unsoldId;
                using (var session = test.Db.GetSession())
                {
                    // Five lines cover each case the step must tell apart: sold sale, second
                    // commission part, unsold sale, no sale, and an unrelated part.
                    var oem = new Part(session) { Code = "TBS-OEM" };
                    var sold = new Sale(session) { SaleDate = new DateTime(2018, 2, 3), Status = new SaleStatus(session) { IsSold = true } };
                    var unsold = new Sale(session) { SaleDate = new DateTime(2018, 2, 4) };
                    new Material(session) { Sale = sold, Part = oem, TotalGrossProfit = 120m, Quantity = 1 };
                    new Material(session) { Sale = sold, Part = new Part(session) { Code = "TBS-GP Commision" }, TotalGrossProfit = 80m, Quantity = 1 };
                    new Material(session) { Sale = unsold, Part = oem, TotalGrossProfit = 50m, Quantity = 1 };
                    new Material(session) { Part = oem, TotalGrossProfit = 10m, Quantity = 1 };
                    new Material(session) { Sale = sold, Part = new Part(session) { Code = "OTHER" }, TotalGrossProfit = 30m, Quantity = 1 };
                    session.CommitChanges();
                    (soldId, unsoldId) = (sold.ID, unsold.ID);
                }
                SetVersion(test.Db, 180200);
                using (var db = new DbLayer(test.ConnectionString))
                {
                    db.Initialize();
                    Assert.ThrowsAny<Exception>(() => db.UpgradeDb());
                    // UpgradeDb throws on this database, so the 180201 step is taken from the
                    // queue and run by hand, each time in a new session.
                    var step = Assert.Single(db.Commands.OfType<DbActionUpgradeCommand>(), c => c.Build == 180201);
                    // Running the step twice shows that converted lines are not converted again:
                    // there are still three services afterwards.
                    for (int run = 0; run < 2; run++)
                        using (var uow = db.GetSession())
                            step.ExecuteCommand(uow, db);
                }

                using (var session = test.Db.GetSession())
                {
                    var services = new XPCollection<VendorService>(session).OrderBy(v => v.ID).ToList();
                    // Part TBS-OEM becomes product TBSPT-OEM and TBS-GP Commision becomes
                    // TBSPT-SALE; the sale-less line and the OTHER line make no service.
                    Assert.Equal(new[] { "TBSPT-OEM", "TBSPT-SALE", "TBSPT-OEM" }, services.Select(v => v.Product.LookupCode));
                    Assert.Equal(new[] { soldId, soldId, unsoldId }, services.Select(v => v.Sale.ID));
                    Assert.All(services, v => Assert.Equal((1m, v.Sale.SaleDate), (v.SaleCommissionMultiplier, v.SubmissionDate)));
                    // Each sold line gets one commission whose four amounts all equal its
                    // TotalGrossProfit, 120 and 80; the unsold sale's service gets none.
                    Assert.Equal(new[] { (120m, 120m, 120m, 120m), (80m, 80m, 80m, 80m) }, services.Take(2).Select(v => Assert.Single(v.Commissions))
                        .Select(c => (c.BaseVendorCommission, c.BaseSaleCommission, c.TotalVendorCommission, c.TotalSaleCommission)));
                    Assert.Empty(services[2].Commissions);
                    var lines = new XPCollection<Material>(session).OrderBy(m => m.ID).ToList();
                    // The sale-less line is marked converted but keeps quantity 1. Converted lines
                    // with a sale drop to 0, and the OTHER line is untouched.
                    Assert.Equal(new[] { "converted", "converted", "converted", "converted", null }, lines.Select(m => m.Comment));
                    Assert.Equal(new[] { 0m, 0m, 0m, 1m, 1m }, lines.Select(m => m.Quantity));
                }
            }
        }

        [Fact]
        public void SessionsOfAUserStampTheirSaves()
        {
            using (var test = new TestDb())
            {
                // A session from CreateSession(7) is bound to user 7. Reading the dealer back
                // through a plain session shows that both CreatedBy and LastModifiedBy were
                // stamped on commit.
                var session = ((ISessionCreator)test.Db).CreateSession(7);
                var dealer = new Dealer(session);
                session.CommitChanges();
                var stored = test.Db.GetSession().GetObjectByKey<Dealer>(dealer.ID);
                Assert.Equal(7, stored.CreatedBy);
                Assert.Equal(7, stored.LastModifiedBy);
            }
        }
    }
}
