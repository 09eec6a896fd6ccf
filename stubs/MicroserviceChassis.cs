// Stand-in for Braroro.Elvovia.TC.Libs.MicroserviceChassis (the maker's chassis, not to be had here): the service's
// host, built with Microsoft.Extensions.Hosting from appsettings.json and the command line.
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        public static async Task Main(DependencyFactoryBase factory, string[] args) => await BuildHost(factory, args).RunAsync();

        /// <summary>
        /// The host with the factory's registrations and the chassis' message broker and status map;
        /// appsettings.json is read beside the program, and the command line (--Section:Key=value) overrides it.
        /// </summary>
        public static IHost BuildHost(DependencyFactoryBase factory, string[] args)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
            factory.Initialize(builder.Services, builder.Configuration);
            builder.Services.AddSingleton<IMessageBroker, MessageBroker>();
            builder.Services.AddSingleton<IStatusMap, FileStatusMap>();
            return builder.Build();
        }
    }
}
