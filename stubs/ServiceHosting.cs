// Stand-in for the maker's hosted-service library: a BackgroundService with a logger and one
// periodic timer.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : BackgroundService
    {
        private ITimer timer;

        protected HostedServiceBase()
        {
            Logger = new Logger(GetType().Name);
        }

        protected Logger Logger { get; }

        /// <summary>
        /// OnTimerElapsed runs at once, then every options.Interval seconds.
        /// </summary>
        protected void StartTimer(TimerOptions options)
        {
            timer = TimerFactory.CreateInstance(OnTimerElapsed, options.Interval, GetType().Name);
            timer.Start();
        }

        protected virtual void OnTimerElapsed(object state) { }

        public override void Dispose()
        {
            Dispose(true);
            base.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer?.Dispose();
            }
        }
    }

    public static class ServiceHostingExtensions
    {
        public static void RegisterService<T>(this IDependencyFactory factory) where T : class, IHostedService
        {
            factory.Services.AddHostedService<T>();
        }
    }
}
