/*
 * Hosted service that, when enabled, starts a timer and on each tick asks IDiagnosticStatus to
 * gather diagnostics, then logs completion. Unlike TaskArchive's tick, this one does not catch
 * exceptions from GetDiagnostic.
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
	public class TaskDiagnostic : HostedServiceBase
	{
		private readonly IMessageBroker messageBroker;
		private readonly ITaskDiagnosticConfig config;
		private readonly IDiagnosticStatus workingSignDiagnostic;
		private readonly object locker = new object();

		public TaskDiagnostic(IMessageBroker messageBroker, ITaskDiagnosticConfig config, IDiagnosticStatus workingSignDiagnostic)
		{
			this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
			this.config = config ?? throw new ArgumentNullException(nameof(config));
			this.workingSignDiagnostic = workingSignDiagnostic ?? throw new ArgumentNullException(nameof(workingSignDiagnostic));
		}

		protected override Task ExecuteAsync(CancellationToken cancellationToken)
		{
			// A disabled task returns at once without starting the timer.
			if (!config.Enabled) return Task.CompletedTask;

            StartTimer(config.Timer);
			return Task.CompletedTask;
		}

		protected override void OnTimerElapsed(object state)
		{
			workingSignDiagnostic.GetDiagnostic();

			Logger.Info($"Work done.");
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The injected message broker is disposed only on explicit disposal, after the base
			// Dispose call.
			if (disposing)
			{
				messageBroker?.Dispose();
			}
		}
	}
}
