/*
 * On a thread-pool task, at most once a day at or after HourToRun, or when forced, recalculates
 * every dealer's multipliers in a new session. The run time and log entry are recorded first.
 */
using DevExpress.Xpo;
using Expand.Data.Db;
using Expand.Data.Objects;
using System;
using System.Threading.Tasks;

namespace Expand.Data
{
    public class UpdateDealerBandsScheduledTask : IDbLayerScheduledTask
    {
        DateTime? LastRunTime;
        int HourToRun = 1;

        public UpdateDealerBandsScheduledTask()
        {
            var chk = DateTime.Now.AddDays(-2);
            // Starts at 1:00 two days back, so the first check after 1 a.m. runs at once.
            LastRunTime = new DateTime(chk.Year, chk.Month, chk.Day, HourToRun, 0, 0);
        }

        public Task Run(DbLayer db, bool Force = false)
        {
            return Task.Run(() =>
            {
                if (Force | (DateTime.Now.Subtract(LastRunTime.Value).TotalDays >= 1 & DateTime.Now.Hour >= HourToRun))
                {
                    LastRunTime = DateTime.Now;
                    db.RaiseLogInfo("Running UpdateDealerBands Scheduled Task");
                    using (ExpandSession Session = db.GetSession())
                    {
                        foreach (Dealer dealer in new XPCollection<Dealer>(Session))
                        {
                            // Each dealer is committed by itself, so if one throws, the dealers
                            // before it stay saved and the rest are skipped.
                            dealer.UpdateMultipliers();
                            Session.CommitChanges();
                        }
                    }
                }
            });
        }
    }
}
