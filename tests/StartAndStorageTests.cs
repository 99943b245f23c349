/*
 * Checks that the container registers TaskMeasurement, TaskDiagnostic and TaskAlarm in that order,
 * with their settings bound from appsettings.json, and that the measurement repository stores,
 * lists and deletes measurements.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tests
{
    public class StartAndStorageTests
    {
        [Fact]
        public void ContainerGivesTheThreeTasksWithSettingsFromAppsettings()
        {
            using var adapter = new AdapterHost();

            // GetServices returns hosted services in registration order, so this pins the order as
            // well as the set.
            Assert.Equal(new[] { typeof(TaskMeasurement), typeof(TaskDiagnostic), typeof(TaskAlarm) }, adapter.Host.Services.GetServices<IHostedService>().Select(s => s.GetType()));
            var measurement = adapter.Get<ITaskMeasurementConfig>();
            Assert.True(measurement.Enabled && measurement.RecoverEnabled);
            Assert.Equal("mvds.measurement.offline", measurement.OutcomingQueueOffline);
            Assert.Equal(10, adapter.Get<ITaskDiagnosticConfig>().Timer.Interval);
            Assert.Equal("mvds.alarm", adapter.Get<ITaskAlarmConfig>().AlarmQueue);
        }

        [Fact]
        public async Task RepositoryCreatesListsAndDeletesMeasurements()
        {
            using var adapter = new AdapterHost();
            // The store is emptied first so that the counts below see only this test's rows.
            var repository = adapter.EmptyStore();

            await repository.Create(AdapterHost.Measure(1, "L1"));
            await repository.Create(new[] { AdapterHost.Measure(1, "L2"), AdapterHost.Measure(2, "L3") });
            // An empty batch has to succeed and add nothing: after these three calls exactly three
            // measurements are stored.
            await repository.Create(Array.Empty<MarksmanMeasureDb>());

            var stored = (await repository.GetAll()).OrderBy(m => m.LaneIdentifier).ToList();
            Assert.Equal(new[] { "L1", "L2", "L3" }, stored.Select(m => m.LaneIdentifier));
            // Each stored measurement gets an Id of its own.
            Assert.Equal(3, stored.Select(m => m.Id).Distinct().Count());
            // After ordering by lane, index 2 is L3, the one created for unit 2, so this checks
            // that its fields survive the round trip.
            Assert.Equal((2, new DateTime(2026, 12, 13, 10, 0, 0), 80, 450), (stored[2].DetectionUnitId, stored[2].MeasurementTime, stored[2].Speed, stored[2].VehicleLength));

            // Passing the read entities for L1 and L3 leaves only L2 stored.
            await repository.Delete(stored.Where(m => m.LaneIdentifier != "L2"));
            Assert.Equal("L2", Assert.Single(await repository.GetAll()).LaneIdentifier);
        }
    }
}
