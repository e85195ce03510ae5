/*
 * Runs a set of scheduled tasks against one DbLayer about once a minute. The constructor first
 * tries to create, by reflection, one instance of each type in this assembly that implements
 * IDbLayerScheduledTask, and only then starts a one-minute System.Timers.Timer whose Elapsed
 * handler runs those tasks in turn. Stop and Start pause and resume the timer but keep the loaded
 * list. A failure to create or run a task is logged through the DbLayer's RaiseLogInfo, and the
 * other tasks go on.
 */
using DevExpress.Xpo;
using Expand.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Expand.Data.Db
{
    class ScheduledTaskManager
    {
        System.Timers.Timer MainTimer;
        DateTime LastRunTime = DateTime.Now;
        DbLayer AttachedDbLayer;
        public ScheduledTaskManager(DbLayer db)
        {
            this.AttachedDbLayer = db;
            LoadScheduledTasks();
            // The interval is one minute expressed in milliseconds, 60000.
            MainTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            MainTimer.Elapsed += MainTimer_Elapsed;
            MainTimer.Start();
            AttachedDbLayer.RaiseLogInfo($"Loaded {ScheduledTasks.Count} scheduled tasks and started timer");
        }

        /// <summary>
        /// Tasks are awaited one at a time, in list order. A task that throws is logged and the
        /// pass goes on with the next one, as this async void handler has no caller to observe it.
        /// </summary>
        private async void MainTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            foreach (var task in ScheduledTasks)
            {
                try
                {
                    await task.Run(AttachedDbLayer, false);
                }
                catch (Exception ex)
                {
                    AttachedDbLayer.RaiseLogInfo("Error with ScheduledTask " + task.GetType().Name + " - " + ex.ToFullMessage());
                }
            }
            // Written only after all tasks of the pass have finished or failed.
            LastRunTime = DateTime.Now;
        }

        public void Stop()
        {
            this.MainTimer.Stop();
        }

        public void Start()
        {
            this.MainTimer.Start();
        }

        List<IDbLayerScheduledTask> fScheduledTasks;
        public List<IDbLayerScheduledTask> ScheduledTasks
        {
            get
            {
                // Created on first read, so LoadScheduledTasks can add to it without a separate
                // setup step.
                if (fScheduledTasks == null) fScheduledTasks = new List<IDbLayerScheduledTask>();
                return fScheduledTasks;
            }
        }

        public void LoadScheduledTasks()
        {
            // GetInterfaces on the interface itself does not list it, so this filter leaves out
            // IDbLayerScheduledTask and keeps the types that implement it.
            foreach (var type in typeof(ScheduledTaskManager).Assembly.GetTypes().Where(t => typeof(IDbLayerScheduledTask).IsAssignableFrom(t) && t.GetInterfaces().Contains(typeof(IDbLayerScheduledTask))).ToList())
            {
                // A type with no public parameterless constructor, or an abstract one, throws
                // here; it is logged and skipped, so the remaining types still load.
                try
                {
                    // Each call appends. Calling the method again adds a second instance of every
                    // type.
                    ScheduledTasks.Add((IDbLayerScheduledTask)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    AttachedDbLayer.RaiseLogInfo("Error with ScheduledTask type " + type.Name + " - " + ex.ToFullMessage());
                }
            }
        }
    }
}
