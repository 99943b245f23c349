// Stand-in for the maker's dependency-injection library: registrations go into a
// Microsoft.Extensions.DependencyInjection service collection, which ServiceProgram builds.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyFactory
    {
        IServiceCollection Services { get; }
    }

    public abstract class DependencyFactoryBase<T> : IDependencyFactory where T : DependencyFactoryBase<T>
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() =>
        {
            var factory = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            factory.OnInitialize();
            return factory;
        });

        /// <summary>
        /// Created through the protected constructor on first use; OnInitialize runs once.
        /// </summary>
        public static T Instance => instance.Value;

        public IServiceCollection Services { get; } = new ServiceCollection();

        protected abstract void OnInitialize();

        public void RegisterType<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            Services.AddTransient<TService, TImplementation>();
        }

        public void RegisterTypeAsSingleton<TService>() where TService : class
        {
            Services.AddSingleton<TService>();
        }
    }

    public interface IDependencyResolver
    {
        T Resolve<T>();
    }

    public class DependencyResolver : IDependencyResolver
    {
        private readonly IServiceProvider serviceProvider;

        public DependencyResolver(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public T Resolve<T>()
        {
            return serviceProvider.GetRequiredService<T>();
        }
    }
}
