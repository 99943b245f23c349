// Stand-in for the maker's microservice chassis: builds a generic host from the factory's
// registrations and the other stand-ins, and runs it until Ctrl+C.
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        public static Task Main(IDependencyFactory factory)
        {
            return Build(factory).RunAsync();
        }

        /// <summary>
        /// Settings come from appsettings.json in the base directory, then environment variables
        /// (such as MessageBroker__Folder).
        /// </summary>
        public static IHost Build(IDependencyFactory factory)
        {
            var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
            builder.Configuration.AddJsonFile("appsettings.json").AddEnvironmentVariables();

            foreach (var registration in factory.Services)
            {
                builder.Services.Add(registration);
            }

            // Each task gets a broker of its own, as each names it after itself.
            builder.Services.AddTransient<IMessageBroker, FolderMessageBroker>();
            builder.Services.AddSingleton<IStatusMap, JsonStatusMap>();
            builder.Services.AddSingleton<IDependencyResolver, DependencyResolver>();

            return builder.Build();
        }
    }
}
