// Stand-in for the maker's utilities: timer settings, the clock, and the dictionary extension
// that the tasks share their status map through.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public class TimerOptions
    {
        /// <summary>
        /// Seconds between two ticks.
        /// </summary>
        public int Interval { get; set; }
    }

    public interface ITimer : IDisposable
    {
        void Start();
    }

    public static class TimerFactory
    {
        /// <summary>
        /// The timer ticks at once on Start, then every interval seconds; name is handed to the
        /// callback as its state.
        /// </summary>
        public static ITimer CreateInstance(TimerCallback callback, int seconds, string name)
        {
            return new IntervalTimer(new Timer(callback, name, Timeout.Infinite, Timeout.Infinite), TimeSpan.FromSeconds(seconds));
        }

        private class IntervalTimer : ITimer
        {
            private readonly Timer timer;
            private readonly TimeSpan interval;

            public IntervalTimer(Timer timer, TimeSpan interval)
            {
                this.timer = timer;
                this.interval = interval;
            }

            public void Start() => timer.Change(TimeSpan.Zero, interval);

            public void Dispose() => timer.Dispose();
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Sets the value under a lock on the dictionary, so readers that take the same lock see
        /// whole updates.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            lock (dictionary)
            {
                dictionary[key] = value;
            }
        }
    }
}
