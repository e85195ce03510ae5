/*
 * On a thread-pool task, checks whether a day has passed since the last run and the hour is at
 * least HourToRun, or whether the run is forced. If so, it records the run time, logs, and
 * iterates over every User in a new session.
 */
using DevExpress.Xpo;
using Expand.Data.Db;
using Expand.Data.Objects;
using System;
using System.Threading.Tasks;

namespace Expand.Data
{
    public class NoteRemindersScheduledTask : IDbLayerScheduledTask
    {
        DateTime? LastRunTime;
        int HourToRun = 1;

        public NoteRemindersScheduledTask()
        {
            var chk = DateTime.Now.AddDays(-2);
            // Starts at 1:00 two days back, so the first check after 1 a.m. runs at once.
            LastRunTime = new DateTime(chk.Year, chk.Month, chk.Day, HourToRun, 0, 0);
        }

        public Task Run(DbLayer db, bool Force = false)
        {
            return Task.Run(() =>
            {
                // Example: last run 1:00 on day 1; at 0:30 on day 3 the hour test fails, and at
                // 1:10 the task runs.
                if (Force | (DateTime.Now.Subtract(LastRunTime.Value).TotalDays >= 1 & DateTime.Now.Hour >= HourToRun))
                {
                    // Set before the work starts, so a run that throws is not repeated until a day
                    // later.
                    LastRunTime = DateTime.Now;
                    db.RaiseLogInfo("Running NoteReminders Scheduled Task");
                    using (ExpandSession Session = db.GetSession())
                    {
                        foreach (User user in new XPCollection<User>(Session))
                        {
                        }
                    }
                }
            });
        }
    }
}
