/*
 * Takes vehicle measurements from config.IncomingQueue, drops those whose detection unit is not in
 * the device cache, stamps the rest with the time they were received and sends them to the live
 * queue; a measurement that cannot be sent is written to the repository instead. When
 * config.RecoverEnabled is set, a separate "Recovery" timer sends the stored measurements to the
 * offline queue every RecoveryTimerInterval and deletes those that went through. ExecuteAsync
 * subscribes only after GetDevices, so the handler's unit check runs against a filled cache. The
 * handler and the recovery timer work on the same repository.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;
using ITimer = Braroro.Elvovia.TC.Libs.Abstractions.Util.ITimer;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks
{
    /// <summary>
    /// Forwards vehicle measurements live, and stores those that cannot be sent to send them
    /// offline later.
    /// </summary>
    /// <seealso cref="Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks.TaskBase" />
    public class TaskMeasurement : TaskBase
    {
        #region Private Fields

        private readonly IMessageBroker messageBroker;
        private readonly ITaskMeasurementConfig config;
        private readonly IMarksmanMeasureDbRepository repository;
        /// <summary>
        /// Stays null when recovery is disabled or when setup fails before this timer is created,
        /// which is why Dispose uses ?. on it.
        /// </summary>
        protected ITimer timerForRecovery;

        #endregion

        public TaskMeasurement(IMessageBroker messageBroker, IStatusMap statusMap, ITaskMeasurementConfig config, IMarksmanMeasureDbRepository repository) : base(statusMap)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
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
                messageBroker.Subscribe<MarksmanMeasureDb>(config.IncomingQueue, MeasurementReceived);

                if (config.RecoverEnabled)
                {
                    timerForRecovery = TimerFactory.CreateInstance(SendStoredMeasurements, config.RecoveryTimerInterval, "Recovery");
                    timerForRecovery.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex.Message}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs once for each incoming message; every exception is caught and logged, so none
        /// leaves the handler, and a measurement whose storing fails is lost after that log line.
        /// </summary>
        private void MeasurementReceived(MarksmanMeasureDb measure)
        {
            try
            {
                // Matched on Id: a measure with DetectionUnitId 7 and no cached unit of Id 7 is
                // logged and dropped, neither sent nor stored.
                if (!detectionunitsCache.Any(du => du.Id == measure.DetectionUnitId))
                {
                    Logger.Warn($"Measurement of unknown detection unit dropped: {measure}");
                    return;
                }

                // Set before the send, so a stored measurement keeps the time it arrived, not the
                // time the recovery timer later sends it.
                measure.TimeStamp = Clock.Now;

                if (!messageBroker.Send(config.OutcomingQueueLive, measure))
                {
                    Logger.Warn($"Measurement has not been sent, it is stored: {measure}");
                    // Blocks the handler until the write has finished.
                    repository.Create(measure).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while handling the measurement {measure}: {ex.Message}");
            }
        }

        private void SendStoredMeasurements(object state)
        {
            try
            {
                // Only those sent are deleted; the others wait for the next tick.
                var sent = repository.GetAll().GetAwaiter().GetResult().Where(m => messageBroker.Send(config.OutcomingQueueOffline, m)).ToList();

                // Example: with three measurements stored, if one send fails, sent holds two,
                // those two are deleted and the third stays for the next tick; Delete is skipped
                // when nothing was sent.
                if (sent.Any())
                {
                    Logger.Info($"{sent.Count} stored measurements sent");
                    repository.Delete(sent).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while sending the stored measurements: {ex.Message}");
            }
        }

        /// <summary>
        /// Disposes the recovery timer first, then hands on to the base class for the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            timerForRecovery?.Dispose();
            base.Dispose(disposing);
        }
    }
}
