namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tasks
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
    using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic;

    /// <summary>
    /// Hosted service for obtaining information about graphics and fonts downloaded in panels.
    /// </summary>
    public class TaskGraphicAndFonts : HostedServiceBase
    {
        /// <summary>
        /// Configuration.
        /// </summary>
        private readonly ITaskGraphicAndFontsConfig config;

        /// <summary>
        /// Graphics and fonts Logic.
        /// </summary>
        private readonly IGraphicsAndFonts graphicsAndFonts;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskGraphicAndFonts"/> class.
        /// </summary>
        /// <param name="config">Configuration.</param>
        /// <param name="graphicsAndFonts">Graphics and fonts logic.</param>
        public TaskGraphicAndFonts(ITaskGraphicAndFontsConfig config, IGraphicsAndFonts graphicsAndFonts)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.graphicsAndFonts = graphicsAndFonts ?? throw new ArgumentNullException(nameof(graphicsAndFonts));
        }

        /// <inheritdoc/>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, no timer is started, so OnTimerElapsed never runs and panels are
            // never polled.
            if (!this.config.Enabled)
            {
                return Task.CompletedTask;
            }

            this.StartTimer(this.config.Timer);
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void OnTimerElapsed(object state)
        {
            // Each tick queries graphics and fonts on every panel in one call.
            this.graphicsAndFonts.GetGraphicsAndFontsAllPanels();

            // This line is logged only when the call above returns without throwing.
            Logger.Info("Work done.");
        }
    }
}
