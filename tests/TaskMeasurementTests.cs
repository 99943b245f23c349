/*
 * Tests TaskMeasurement by publishing MarksmanMeasureDb records to the mvds.measurement.incoming
 * queue through the host's broker and checking where they end up: the live queue, the offline
 * queue or the store. Queues are read as folders of JSON files under the host's folder.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tests
{
    public class TaskMeasurementTests
    {
        /// <summary>
        /// The broker is connected before sending, and all measures go to the incoming queue in
        /// argument order.
        /// </summary>
        private static void SendIncoming(AdapterHost adapter, params MarksmanMeasureDb[] measures)
        {
            var broker = adapter.Get<IMessageBroker>();
            broker.Connect();
            foreach (var measure in measures)
            {
                broker.Send("mvds.measurement.incoming", measure);
            }
        }

        [Fact]
        public async Task KnownUnitGoesLiveAndUnknownUnitIsDropped()
        {
            using var adapter = new AdapterHost();
            var repository = adapter.EmptyStore();
            adapter.Start<TaskMeasurement>();

            SendIncoming(adapter, AdapterHost.Measure(99, "unknown"), AdapterHost.Measure(1, "L1"));

            // Waiting for the incoming folder to be empty as well ensures unit 99 was consumed
            // too, so the Single check below cannot pass early.
            AdapterHost.WaitUntil(() => !Directory.EnumerateFiles(Path.Combine(adapter.Folder, "mvds.measurement.incoming"), "*.json").Any() && adapter.Messages<MarksmanMeasureDb>("mvds.measurement.live").Any());
            var live = Assert.Single(adapter.Messages<MarksmanMeasureDb>("mvds.measurement.live"));
            Assert.Equal((1, "L1"), (live.DetectionUnitId, live.LaneIdentifier));
            Assert.NotEqual(default, live.TimeStamp);
            // Measurements that reached the live queue are not kept in the repository.
            Assert.Empty(await repository.GetAll());
        }

        [Fact]
        public void UnsentMeasurementIsStoredThenSentOffline()
        {
            // A recovery interval of 1 lets the offline retry happen within the test's wait.
            using var adapter = new AdapterHost(("TaskMeasurement__RecoveryTimerInterval", "1"));
            var repository = adapter.EmptyStore();
            // A plain file where the live queue's folder should be makes every live send fail.
            File.WriteAllText(Path.Combine(adapter.Folder, "mvds.measurement.live"), "");
            adapter.Start<TaskMeasurement>();

            SendIncoming(adapter, AdapterHost.Measure(1, "L1"));

            AdapterHost.WaitUntil(() => adapter.Messages<MarksmanMeasureDb>("mvds.measurement.offline").Any());
            Assert.Equal("L1", Assert.Single(adapter.Messages<MarksmanMeasureDb>("mvds.measurement.offline")).LaneIdentifier);
            // The record leaves the store once it is sent offline, so the wait ends only when the
            // repository is empty again.
            AdapterHost.WaitUntil(() => !repository.GetAll().Result.Any());
        }
    }
}
