// Stand-in for Braroro.Elvovia.TC.Libs.Abstractions (the maker's chassis, not to be had here): logging, clock,
// configuration sections, timers and hosted services, handing on to Microsoft.Extensions.Hosting.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    /// <summary>
    /// Writes to the console; the extra argument (a method name, an exception) follows the message.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message, object extra = null) => Write("DEBUG", message, extra);

        public static void Info(string message, object extra = null) => Write("INFO", message, extra);

        public static void Warn(string message, object extra = null) => Write("WARN", message, extra);

        public static void Error(string message, object extra = null) => Write("ERROR", message, extra);

        private static void Write(string level, string message, object extra)
        {
            Console.WriteLine($"{Clock.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{(extra == null ? "" : " | " + extra)}");
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    /// <summary>
    /// The settings section that a configuration class is bound to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ConfigExtensions
    {
        /// <summary>
        /// Binds the class's [ConfigSection] section and registers it as a singleton under the interface.
        /// </summary>
        public static void RegisterConfig<TInterface, TImplementation>(this DependencyFactoryBase factory) where TInterface : class where TImplementation : class, TInterface, new()
        {
            var config = new TImplementation();
            factory.Configuration.GetSection(typeof(TImplementation).GetCustomAttribute<ConfigSectionAttribute>().Name).Bind(config);
            factory.Services.AddSingleton<TInterface>(config);
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Mapping
{
    public interface IMapperConfig
    {
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public class TimerOptions
    {
        public TimeSpan DueTime { get; set; }

        public TimeSpan Period { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : BackgroundService
    {
        private readonly object tickLock = new object();
        private Timer timer;

        /// <summary>
        /// Calls OnTimerElapsed after the due time and then each period; a tick that comes while the last one still runs is skipped.
        /// </summary>
        protected void StartTimer(TimerOptions options)
        {
            timer = new Timer(Tick, null, options.DueTime, options.Period);
        }

        protected virtual void OnTimerElapsed(object state)
        {
        }

        private void Tick(object state)
        {
            if (!Monitor.TryEnter(tickLock))
            {
                return;
            }

            try
            {
                OnTimerElapsed(state);
            }
            catch (Exception ex)
            {
                Logger.Error($"{GetType().Name}: {ex.Message}");
            }
            finally
            {
                Monitor.Exit(tickLock);
            }
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            timer?.Change(Timeout.Infinite, Timeout.Infinite);
            return base.StopAsync(cancellationToken);
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer?.Dispose();
                base.Dispose();
            }
        }
    }

    public static class ServiceHostingExtensions
    {
        public static void RegisterService<T>(this DependencyFactoryBase factory) where T : class, IHostedService
        {
            factory.Services.AddHostedService<T>();
        }
    }
}
