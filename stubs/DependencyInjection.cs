// Stand-in for Braroro.Elvovia.Libs.DependencyInjection (the maker's chassis, not to be had here): the dependency
// factory that DependencyFactory derives from, registering into Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public abstract class DependencyFactoryBase
    {
        private readonly object initializing = new object();

        internal IServiceCollection Services { get; private set; }

        internal IConfiguration Configuration { get; private set; }

        /// <summary>
        /// Registers the factory's types into a host's services; one host at a time.
        /// </summary>
        internal void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            lock (initializing)
            {
                Services = services;
                Configuration = configuration;
                OnInitialize();
            }
        }

        protected abstract void OnInitialize();

        /// <summary>
        /// Registers the type under the interface and as itself.
        /// </summary>
        protected void RegisterType<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            Services.TryAddTransient<TImplementation>();
            Services.AddTransient<TInterface>(provider => provider.GetRequiredService<TImplementation>());
        }

        protected void RegisterType<TInterface, TImplementation>(string name) where TInterface : class where TImplementation : class, TInterface
        {
            Services.AddKeyedTransient<TInterface, TImplementation>(name);
        }

        protected void RegisterTypeAsSingleton<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            Services.TryAddSingleton<TImplementation>();
            Services.AddSingleton<TInterface>(provider => provider.GetRequiredService<TImplementation>());
        }
    }

    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}
