/*
 * Tests TaskDiagnostic through AdapterHost by reading the DiagnosticStatusCollection messages it
 * publishes on the mvds.diagnostic queue, each turned into an asset=value string. Without a stream
 * the task reports DU units; the Stream helper acts as a TCP peer on loopback port 9500 that the
 * task connects to, feeds it comma-separated lines and collects the TD reports plus the status
 * dictionary the host shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tests
{
    public class TaskDiagnosticTests
    {
        /// <summary>
        /// Renders a collection as space-separated asset=value pairs; Single throws if a status
        /// carries anything other than exactly one parameter.
        /// </summary>
        private static string Sent(DiagnosticStatusCollection statuses)
        {
            return string.Join(" ", statuses.Items.Select(s => $"{s.AssociatedAsset}={s.Parameters.Single().Value}"));
        }

        /// <summary>
        /// Streams the lines from 127.0.0.1:9500, half a second apart, to a started TaskDiagnostic;
        /// returns what it sent for detectors and the shared states.
        /// </summary>
        private static (List<string> Sent, Dictionary<string, WellKnownDetectionUnitStatusType> States) Stream(params string[] lines)
        {
            var listener = new TcpListener(IPAddress.Loopback, 9500);
            listener.Start();
            try
            {
                using var adapter = new AdapterHost();
                adapter.Start<TaskDiagnostic>();
                // The started task is the side that connects, so the accept waits up to 15 seconds
                // and Result rethrows a timeout or failure.
                using var unit = listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(15)).Result;
                foreach (var line in lines)
                {
                    unit.GetStream().Write(Encoding.ASCII.GetBytes(line + "\n"));
                    Thread.Sleep(500);
                }

                List<string> sent = null;
                // The assignment keeps the latest snapshot for the return, and the TD- filter
                // drops the DU ping reports that share this queue.
                AdapterHost.WaitUntil(() => (sent = adapter.Messages<DiagnosticStatusCollection>("mvds.diagnostic").Select(Sent).Where(s => s.StartsWith("TD-")).ToList()).Any());
                return (sent, adapter.Get<Dictionary<string, WellKnownDetectionUnitStatusType>>());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PingSendsEachSensysUnitsStatus()
        {
            using var adapter = new AdapterHost();
            adapter.Start<TaskDiagnostic>();

            List<string> sent = null;
            AdapterHost.WaitUntil(() => (sent = adapter.Messages<DiagnosticStatusCollection>("mvds.diagnostic").Select(Sent).ToList()).Count >= 2);
            // Order makes the check independent of which unit's report was queued first.
            Assert.Equal(new[] { "DU-1=0", "DU-2=0" }, sent.Order());
        }

        [Fact]
        public void StreamLineGivesEachDetectorsState()
        {
            // Only two detectors are reported although the line has three S groups; the 00 and 01
            // codes come back as 0 with Active for TD-1 and 1 with Inactive for TD-2.
            var (sent, states) = Stream("1,20261213100000.7577,165,S01,a,b,c,00,S02,a,b,c,01,S03,a,b,c,01");

            Assert.Equal("TD-1=0 TD-2=1", Assert.Single(sent));
            Assert.Equal(new Dictionary<string, WellKnownDetectionUnitStatusType> { ["TD-1"] = WellKnownDetectionUnitStatusType.Active, ["TD-2"] = WellKnownDetectionUnitStatusType.Inactive }, states);
        }

        [Fact]
        public void LineWhoseTimestampIsNoDateIsSkipped()
        {
            // The first line's timestamp field is not a date, so its 01 codes must leave no trace:
            // the single report holds only the second line's 00 codes.
            var (sent, _) = Stream("1,Nr. 0,165,S01,a,b,c,01,S02,a,b,c,01", "2,20261213100000.7577,165,S01,a,b,c,00,S02,a,b,c,00");

            Assert.Equal("TD-1=0 TD-2=0", Assert.Single(sent));
        }
    }
}
