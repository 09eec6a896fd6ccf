// Stand-in for Braroro.Elvovia.TC.Omnia.AlarmManagerClient (the maker's alarm manager, not to be had here): the
// alarm snapshots go out through the message broker on the queue the caller names.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClient
    {
        void SendSnapshots(AssetAlarms assetAlarms, string queue);
    }

    public class AlarmManagerClient : IAlarmManagerClient
    {
        private readonly IMessageBroker messageBroker;

        public AlarmManagerClient(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public void SendSnapshots(AssetAlarms assetAlarms, string queue)
        {
            messageBroker.Send(queue, assetAlarms);
        }
    }

    public static class AlarmManagerClientExtensions
    {
        public static void UseAlarmManagerClient(this DependencyFactoryBase factory)
        {
            factory.Services.AddSingleton<IAlarmManagerClient, AlarmManagerClient>();
        }
    }
}
