// Stand-in for Braroro.Elvovia.TC.Libs.Messaging and its Kafka client (the maker's chassis and a broker not to be
// had here): each queue is a folder under Kafka:QueueFolder and each message a JSON file that names its type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; }
    }

    public interface IMessageBroker : IDisposable
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        bool Send(string queue, object message);

        void Subscribe(IEnumerable<string> queues);
    }

    public class MessageBroker : IMessageBroker
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };
        private readonly IKafkaClient kafkaClient;

        public MessageBroker(IKafkaClient kafkaClient)
        {
            this.kafkaClient = kafkaClient ?? throw new ArgumentNullException(nameof(kafkaClient));
        }

        public event EventHandler<MessageEventArgs> MessageReceived;

        public bool Send(string queue, object message)
        {
            try
            {
                kafkaClient.Produce(queue, JsonConvert.SerializeObject(message, settings));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Message not sent on {queue}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Raises MessageReceived with each new message on the queues, as the type it names.
        /// </summary>
        public void Subscribe(IEnumerable<string> queues)
        {
            kafkaClient.Consume(queues, payload => MessageReceived?.Invoke(this, new MessageEventArgs(JsonConvert.DeserializeObject(payload, settings))));
        }

        public void Dispose() => kafkaClient.Dispose();
    }
}

namespace Braroro.Elvovia.TC.Libs.Messaging.Kafka
{
    public interface IKafkaClient : IDisposable
    {
        void Produce(string topic, string payload);

        void Consume(IEnumerable<string> topics, Action<string> onPayload);
    }

    public class KafkaClient : IKafkaClient
    {
        private readonly string folder;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public KafkaClient(IConfiguration configuration)
        {
            folder = configuration["Kafka:QueueFolder"];
        }

        /// <summary>
        /// Writes the payload as a new file of the topic's folder, named in the order of sending.
        /// </summary>
        public void Produce(string topic, string payload)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, topic)).FullName, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}_{Guid.NewGuid():N}");
            File.WriteAllText(path + ".tmp", payload);
            File.Move(path + ".tmp", path + ".json");
        }

        /// <summary>
        /// Hands on each file that comes into the topics' folders after this call, in name order.
        /// </summary>
        public void Consume(IEnumerable<string> topics, Action<string> onPayload)
        {
            foreach (string topic in topics)
            {
                string directory = Directory.CreateDirectory(Path.Combine(folder, topic)).FullName;
                var seen = new HashSet<string>(Directory.GetFiles(directory, "*.json"));
                Task.Run(async () =>
                {
                    while (!stopping.IsCancellationRequested)
                    {
                        foreach (string file in Directory.GetFiles(directory, "*.json").Where(f => !seen.Contains(f)).OrderBy(f => f))
                        {
                            string payload = File.ReadAllText(file);
                            if (payload.Length == 0)
                            {
                                continue; // still being written
                            }
                            seen.Add(file);
                            try
                            {
                                onPayload(payload);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Message {file} not handled: {ex.Message}");
                            }
                        }
                        await Task.Delay(500);
                    }
                });
            }
        }

        public void Dispose() => stopping.Cancel();
    }
}
