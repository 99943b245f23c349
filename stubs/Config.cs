// Stand-in for the maker's configuration library: a settings class is bound from the
// configuration section that its [ConfigSection] names.
using System;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ConfigExtensions
    {
        public static void RegisterConfig<TService, TImplementation>(this IDependencyFactory factory)
            where TService : class
            where TImplementation : class, TService, new()
        {
            var section = typeof(TImplementation).GetCustomAttribute<ConfigSectionAttribute>().Name;

            factory.Services.AddSingleton<TService>(serviceProvider =>
            {
                var config = new TImplementation();
                serviceProvider.GetRequiredService<IConfiguration>().GetSection(section).Bind(config);
                return config;
            });
        }
    }
}
