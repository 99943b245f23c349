/*
 * Builds a test host the way ServiceProgram.Build does, with the message broker pointed at a fresh
 * temporary folder. Tests use it to start one hosted task, empty the measurement store, read the
 * messages in a queue folder and poll until a condition holds. Disposing stops the host's services
 * and then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

// The tests share port 9500, the SQLite file and environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tests
{
    /// <summary>
    /// The adapter's host, built as Program builds it, with its queues in a folder of its own.
    /// </summary>
    public sealed class AdapterHost : IDisposable
    {
        /// <summary>
        /// Settings are environment-variable names, with __ as the section separator; they are set
        /// only for the Build call, read into the configuration there, and cleared afterwards so
        /// the next host does not inherit them.
        /// </summary>
        public AdapterHost(params (string Name, string Value)[] settings)
        {
            Folder = Directory.CreateTempSubdirectory("mvds").FullName;
            // Appended last, so it wins over any MessageBroker__Folder the caller passes: both get
            // set, and the later value is the one that stays.
            settings = settings.Append(("MessageBroker__Folder", Folder)).ToArray();

            foreach (var (name, value) in settings)
            {
                Environment.SetEnvironmentVariable(name, value);
            }

            // DependencyFactory.Instance is one per process, so every host is built from the same
            // registrations, each into a container of its own.
            Host = ServiceProgram.Build(DependencyFactory.Instance);

            foreach (var (name, _) in settings)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        public string Folder { get; }
        public IHost Host { get; }

        public T Get<T>() => Host.Services.GetRequiredService<T>();

        /// <summary>
        /// Starts only the one task of type T; the host itself is never started, so the other tasks
        /// stay idle. Single throws unless exactly one hosted service of that type is registered.
        /// </summary>
        public void Start<T>() where T : IHostedService
        {
            Host.Services.GetServices<IHostedService>().OfType<T>().Single().StartAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads every stored measurement and deletes that list, removing whatever earlier tests
        /// left behind.
        /// </summary>
        public IMarksmanMeasureDbRepository EmptyStore()
        {
            var repository = Get<IMarksmanMeasureDbRepository>();
            repository.Delete(repository.GetAll().Result).Wait();
            return repository;
        }

        /// <summary>
        /// The broker's file names begin with the send time, so ordering by name gives the oldest
        /// message first; a queue that was never written to has no folder and yields an empty list.
        /// </summary>
        public List<T> Messages<T>(string queue)
        {
            var directory = Path.Combine(Folder, queue);
            return Directory.Exists(directory)
                ? Directory.GetFiles(directory, "*.json").Order().Select(f => JsonSerializer.Deserialize<T>(File.ReadAllText(f))).ToList()
                : new List<T>();
        }

        public static MarksmanMeasureDb Measure(int detectionUnitId, string lane)
        {
            return new MarksmanMeasureDb { DetectionUnitId = detectionUnitId, MeasurementTime = new DateTime(2026, 12, 13, 10, 0, 0), LaneIdentifier = lane, Speed = 80, VehicleLength = 450 };
        }

        /// <summary>
        /// Checks every 100 ms and fails the test once 15 seconds have passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // The host goes first, so its tasks and timers stop before their folder is deleted.
            Host.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
