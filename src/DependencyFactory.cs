/*
 * Wires the adapter's parts into the container used by the service host: one shared status cache,
 * a configuration object per task, a Kafka client, five hosted services, and the protocol and
 * logic helpers they depend on, plus the alarm manager client. The hosted tasks get their config
 * and logic objects through constructor injection from these registrations. A task added here
 * therefore needs its config and logic types registered as well.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Services;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tasks;
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter
{
	public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
	{
		protected override void OnInitialize()
		{
			// Registered as a singleton, so every consumer of IStatusCache sees the same cache
			// that TaskArchive fills with signs.
			RegisterTypeAsSingleton<IStatusCache, StatusCache>(); //Singleton

			//Register configurations
			this.RegisterConfig<INTCIP1203Config, NTCIP1203Config>();
			this.RegisterConfig<ITaskDiagnosticConfig, TaskDiagnosticConfig>();
			this.RegisterConfig<ITaskDisplayedConfig, TaskDisplayedConfig>();
			this.RegisterConfig<ITaskArchiveConfig, TaskArchiveConfig>();
			this.RegisterConfig<ITaskGraphicAndFontsConfig, TaskGraphicAndFontsConfig>();
			this.RegisterConfig<ISendMessageServiceConfig, SendMessageServiceConfig>();
			// The mapper is registered under its full type name as key, so it is resolved by that
			// name.
			RegisterType<IMapperConfig, ServiceRequestMapper>(typeof(ServiceRequestMapper).FullName);

			//Register tasks
			RegisterType<IKafkaClient, KafkaClient>();
			// Each of these services takes its own config registered above; for example,
			// TaskArchive needs ITaskArchiveConfig and IStatusCache.
			this.RegisterService<TaskDiagnostic>();
			this.RegisterService<TaskDisplayed>();
			this.RegisterService<TaskArchive>();
			this.RegisterService<TaskGraphicAndFonts>();
			this.RegisterService<SendMessageService>();

			//Protocol
			RegisterType<IDMSStatus, DMSStatus>();
			RegisterType<IDmsModuleDiagnosticStatus, DmsModuleDiagnosticStatus>();
			RegisterType<ICRC, CRC>();
			RegisterType<IDMSMessage, DMSMessage>();
			RegisterType<IDmsFont, DmsFont>();
			RegisterType<IDMSGraphic, DMSGraphic>();
			RegisterType<IDMSSignControl, DMSSignControl>();
			RegisterType<IUtils, Utils>();

			//Logic
			RegisterType<IDiagnosticStatus, DiagnosticStatus>();
			RegisterType<IDisplayedStatus, DisplayedStatus>();
			RegisterType<IGraphicsAndFonts, GraphicsAndFonts>();
			RegisterType<ISendMessage, SendMessage>();
			RegisterType<ICommon, Common>();

			//Alarm Manager
			this.UseAlarmManagerClient();
		}
	}
}
