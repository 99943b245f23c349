/*
 * On each timer tick, collects an Alarm for every cached detector whose entry in the shared status
 * dictionary is Inactive, and sends them as one AlarmCollection to config.AlarmQueue. ExecuteAsync
 * has to run first: it connects the broker, fills the device caches through GetDevices and only
 * then starts the timer, so no tick runs against empty caches. With config.Enabled false none of
 * this happens and no tick ever runs. Errors are logged in both methods and never thrown out of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks
{
    /// <summary>
    /// Raises alarms for the detectors that TaskDiagnostic found inactive.
    /// </summary>
    /// <seealso cref="Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks.TaskBase" />
    public class TaskAlarm : TaskBase
    {
        #region Private Fields

        private readonly IMessageBroker messageBroker;
        private readonly ITaskAlarmConfig config;
        private readonly IDependencyResolver dependencyResolver;

        #endregion

        /// <summary>
        /// statusMap is handed to TaskBase; each other argument that is null throws
        /// ArgumentNullException here, so the task fails when it is built rather than on its first
        /// tick.
        /// </summary>
        public TaskAlarm(IMessageBroker messageBroker, IStatusMap statusMap, ITaskAlarmConfig config, IDependencyResolver dependencyResolver) : base(statusMap)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        protected override void OnTimerElapsed(object state)
        {
            try
            {
                // Built anew on each tick, so alarms are never carried over: a detector that stays
                // inactive gets a fresh alarm, with a new AlarmTime, on every tick.
                var alarms = new AlarmCollection
                {
                    Items = new List<Alarm>()
                };

                // The dictionary that TaskDiagnostic fills, read under the same lock.
                var statuses = dependencyResolver.Resolve<Dictionary<string, WellKnownDetectionUnitStatusType>>();

                // Locks the dictionary object itself, as AddOrUpdate does when writing, so this
                // loop never runs while such a writer is changing it.
                lock (statuses)
                {
                    foreach (var detector in detectorsCache.Values.SelectMany(d => d))
                    {
                        // A detector with no entry yet counts as not inactive: with TD-1 Inactive,
                        // TD-2 Active and no entry for a third detector, only TD-1 gets an alarm.
                        if (statuses.TryGetValue(detector.Uid, out var status) && status == WellKnownDetectionUnitStatusType.Inactive)
                        {
                            alarms.Items.Add(new Alarm
                            {
                                AssociatedAsset = detector.Uid,
                                AlarmTime = Clock.Now
                            });
                        }
                    }
                }

                // Nothing at all is sent when no detector is inactive, rather than an empty
                // collection.
                if (!alarms.Items.Any())
                {
                    return;
                }

                Logger.Info($"Sending {alarms.Items.Count} alarms");

                // A failed send is only logged; these alarms are not kept, and the next tick
                // rebuilds them from the statuses current at that time.
                if (!messageBroker.Send(config.AlarmQueue, alarms))
                {
                    Logger.Warn("Current alarms have not been sent");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while accomplishing the task: {ex.Message}");
                Logger.Debug($"Details: {ex.StackTrace}");
            }
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            try
            {
                messageBroker.Connect();
                GetDevices();
                messageBroker.Name = GetType().Name;
                StartTimer(config.Timer);
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex.Message}");
            }

            return Task.CompletedTask;
        }
    }
}
