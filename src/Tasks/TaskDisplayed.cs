/*
 * Follows the same timer pattern as TaskDiagnostic, but each tick calls
 * IDisplayedStatus.GetDisplayedStatus and then logs completion. Exceptions from that call are not
 * caught here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tasks
{
	public class TaskDisplayed : HostedServiceBase
	{
		private readonly IMessageBroker messageBroker;
		private readonly ITaskDisplayedConfig config;
		private readonly IDisplayedStatus displayedStatus;

		public TaskDisplayed(IMessageBroker messageBroker, ITaskDisplayedConfig config, IDisplayedStatus displayedStatus)
		{
			this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
			this.config = config ?? throw new ArgumentNullException(nameof(config));
			this.displayedStatus = displayedStatus ?? throw new ArgumentNullException(nameof(displayedStatus));
		}

		protected override Task ExecuteAsync(CancellationToken cancellationToken)
		{
			// When config.Enabled is false, no timer is started and the method completes
			// immediately.
			if (!config.Enabled) return Task.CompletedTask;

            StartTimer(config.Timer);
			return Task.CompletedTask;
		}

		protected override void OnTimerElapsed(object state)
		{
			displayedStatus.GetDisplayedStatus();

			Logger.Info($"Work done.");
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Only an explicit Dispose releases the message broker, and only after base.Dispose
			// has run.
			if (disposing)
			{
				messageBroker?.Dispose();
			}
		}
	}
}
