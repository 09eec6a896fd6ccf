namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Services
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
    using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic;

    /// <summary>
    /// Hosted service for sending messages to panels.
    /// </summary>
    public class SendMessageService : HostedServiceBase
    {
        /// <summary>
        /// Message broker provides access to message queues in the system.
        /// </summary>
        private readonly IMessageBroker messageBroker;

        /// <summary>
        /// Service configuration which includes name of incoming queue for receiving messages requests from other microservices.
        /// </summary>
        private readonly ISendMessageServiceConfig sendMessageServiceConfig;

        /// <summary>
        /// Logic to process messages that need to be sent out to panels.
        /// </summary>
        private readonly ISendMessage sendMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="SendMessageService"/> class.
        /// </summary>
        /// <param name="messageBroker"><see cref="MessageBroker"/>to interact with application message queues.</param>
        /// <param name="sendMessageServiceConfig">Service configuration.</param>
        /// <param name="sendMessage">Logic interface that process messages received through queues.</param>
        public SendMessageService(IMessageBroker messageBroker, ISendMessageServiceConfig sendMessageServiceConfig, ISendMessage sendMessage)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.sendMessageServiceConfig = sendMessageServiceConfig ?? throw new ArgumentNullException(nameof(sendMessageServiceConfig));
            this.sendMessage = sendMessage ?? throw new ArgumentNullException(nameof(sendMessage));
        }

        /// <summary>
        /// Start hosted service functionality.
        /// </summary>
        /// <param name="cancellationToken">Hosted service execution cancellation token.</param>
        /// <returns>Task.</returns>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // A null or empty queue list leaves the handler unattached, so no messages are ever
            // processed.
            if (this.sendMessageServiceConfig.IncomingQueues != null && this.sendMessageServiceConfig.IncomingQueues.Count > 0)
            {
                // The handler is attached before subscribing so that messages arriving as soon as
                // the subscription opens are not missed.
                this.messageBroker.MessageReceived += this.MessageBrokerMessageReceived;
                this.messageBroker.Subscribe(this.sendMessageServiceConfig.IncomingQueues);
            }
            else
            {
                Logger.Info("Message broker is disabled");
            }

            // Nothing is awaited here; all processing is driven afterwards by MessageReceived
            // events.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Process incoming messages.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MessageBrokerMessageReceived(object sender, MessageEventArgs e)
        {
            // Messages of any other type are silently ignored.
            if (!(e.Message is OperativeStatusCollection operativeStatusCollection))
            {
                return;
            }

            // Null or empty batches are dropped here, so ProcessMessages only ever receives at
            // least one item.
            if (operativeStatusCollection.Items == null || !operativeStatusCollection.Items.Any())
            {
                return;
            }

            Logger.Debug($"received {operativeStatusCollection.Items.Count()} messages to send");

            this.sendMessage.ProcessMessages(operativeStatusCollection.Items);
        }

        /// <summary>
        /// Release allocated unmanaged resources and perform other cleanup operations before
        /// the <see cref="SendMessageService"/> is reclaimed by garbage collection. Overrides
        /// disposing operation.
        /// </summary>
        /// <param name="disposing">True if disposing this object.</param>
        protected override void Dispose(bool disposing)
        {
            // The handler is detached before the broker is disposed so that no further messages
            // reach this service while it is being torn down.
            base.Dispose(disposing);

            if (this.messageBroker != null)
            {
                this.messageBroker.MessageReceived -= this.MessageBrokerMessageReceived;
                // This service disposes the broker it was given, so the same broker instance must
                // not be used elsewhere after this service is disposed.
                this.messageBroker.Dispose();
            }
        }
    }
}
