/*
 * Starts only TaskAlarm, in a host whose shared detector-status dictionary has been preset, and
 * then reads what lands in the mvds.alarm queue folder. One test expects a single collection
 * holding a single alarm for the one inactive detector that was discovered; the other expects no
 * message when every detector is active.
 */
using System.Collections.Generic;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tests
{
    public class TaskAlarmTests
    {
        /// <summary>
        /// The dictionary comes from the same container that TaskAlarm resolves it from, and it is
        /// filled before Start, so the first tick already sees these states.
        /// </summary>
        private static AdapterHost StartWith(params (string Uid, WellKnownDetectionUnitStatusType State)[] states)
        {
            var adapter = new AdapterHost();
            var shared = adapter.Get<Dictionary<string, WellKnownDetectionUnitStatusType>>();
            foreach (var (uid, state) in states)
            {
                shared.AddOrUpdate(uid, state);
            }

            adapter.Start<TaskAlarm>();
            return adapter;
        }

        /// <summary>
        /// Also device discovery: TD-3 has progressid 2, and TD-4 belongs to a unit of another
        /// DeviceType, so neither is cached.
        /// </summary>
        [Fact]
        public void OnlyInactiveDetectorsOfDiscoveredUnitsGetAnAlarm()
        {
            using var adapter = StartWith(("TD-1", WellKnownDetectionUnitStatusType.Inactive), ("TD-2", WellKnownDetectionUnitStatusType.Active),
                ("TD-3", WellKnownDetectionUnitStatusType.Inactive), ("TD-4", WellKnownDetectionUnitStatusType.Inactive));

            // Waits for the first alarm file; the nested Single calls then check that exactly one
            // collection arrived and that it holds exactly one alarm.
            AdapterHost.WaitUntil(() => adapter.Messages<AlarmCollection>("mvds.alarm").Count > 0);
            var alarm = Assert.Single(Assert.Single(adapter.Messages<AlarmCollection>("mvds.alarm")).Items);
            Assert.Equal("TD-1", alarm.AssociatedAsset);
        }

        [Fact]
        public void AllActiveSendsNothing()
        {
            using var adapter = StartWith(("TD-1", WellKnownDetectionUnitStatusType.Active), ("TD-2", WellKnownDetectionUnitStatusType.Active));

            // Gives the timer time to tick before checking that nothing was written; a queue
            // folder that was never created yields an empty list.
            Thread.Sleep(1500);
            Assert.Empty(adapter.Messages<AlarmCollection>("mvds.alarm"));
        }
    }
}
