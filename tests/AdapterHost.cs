/*
 * Runs the adapter's real host, built by ServiceProgram from DependencyFactory, against a sign
 * simulator inside a temporary folder of its own. The simulator is created first because the
 * status map written for the host must hold the simulator's port. Command-line overrides shorten
 * the task timers, so that results come within about a second. A second MessageBroker reads the
 * same queue folder and gathers every message the adapter sends into Received. Tests then poll
 * Received or the cache with WaitFor until a condition holds, or fail after the timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using Lextm.SharpSnmpLib;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using SignSimulator;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    /// <summary>
    /// The service's host as ServiceProgram builds it from DependencyFactory, with its own folder and status map,
    /// and a sign simulator on a free port holding the shipped values file; reads the queues the adapter sends on.
    /// </summary>
    public sealed class AdapterHost : IDisposable
    {
        /// <summary>
        /// Prefixes end with a dot so that a row or column can be appended; CurrentBuffer, for
        /// example, is MessageTable followed by "3.5.1".
        /// </summary>
        public const string MessageTable = "1.3.6.1.4.1.1206.4.2.3.5.8.1.";
        public const string CurrentBuffer = MessageTable + "3.5.1";
        public const string GraphicTable = "1.3.6.1.4.1.1206.4.2.3.10.6.1.";
        public const string ShortErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.1.0";

        /// <summary>
        /// A fresh folder for each host keeps the queues, status map and pictograms of separate
        /// tests apart; Dispose deletes it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("ntcip").FullName;
        private readonly IHost host;
        private readonly MessageBroker queues;

        public AdapterHost(int moduleType = 1, params string[] settings)
            : this(port => new[] { Sign(1, 1, $"1;127.0.0.1;{port};{moduleType}") }, settings)
        {
        }

        public AdapterHost(Func<int, JObject[]> signs, params string[] settings)
        {
            // Port 0 leaves the choice of port open; Module.Port gives the port actually in use.
            Module = new SignModule(new IPEndPoint(IPAddress.Loopback, 0), Path.Combine(AppContext.BaseDirectory, "graphic-module.txt"));
            Pictograms = Directory.CreateDirectory(Path.Combine(folder, "pictograms")).FullName;
            File.WriteAllText(Path.Combine(folder, "statusmap.json"), new JArray(signs(Module.Port)).ToString());
            // Command-line values override appsettings.json. Archive starts at once, graphics and
            // fonts at 0.3 s, and diagnostic and displayed at 0.5 s, then once a second.
            var args = new[]
            {
                $"--StatusMap:File={Path.Combine(folder, "statusmap.json")}",
                $"--Kafka:QueueFolder={Path.Combine(folder, "queues")}",
                $"--SendMessageService:PictogramsFilesLocation={Pictograms}",
                "--TaskArchive:Timer:DueTime=00:00:00",
                "--TaskGraphicAndFonts:Timer:DueTime=00:00:00.3",
                "--TaskDiagnostic:Timer:DueTime=00:00:00.5",
                "--TaskDiagnostic:Timer:Period=00:00:01",
                "--TaskDisplayed:Timer:DueTime=00:00:00.5",
                "--TaskDisplayed:Timer:Period=00:00:01"
            };
            // The caller's settings come after the defaults, and for a repeated key the
            // command-line provider keeps the later value, so a test can override any default.
            host = ServiceProgram.BuildHost(DependencyFactory.Instance, args.Concat(settings).ToArray());

            // Reads Kafka:QueueFolder from the host's own configuration, so this broker sees the
            // folders the adapter writes to.
            queues = new MessageBroker(new KafkaClient(Service<IConfiguration>()));
            queues.MessageReceived += (sender, e) => Received.Enqueue(e.Message);
            // Consume marks files that already exist as seen, so subscribing before host.Start
            // collects every message from the adapter's first tick onward.
            queues.Subscribe(new[] { "ntcip-diagnostic-status", "ntcip-alarms", "ntcip-displayed-status" });
            host.Start();
        }

        public SignModule Module { get; }

        public string Pictograms { get; }

        /// <summary>
        /// A concurrent queue is used because the broker's polling tasks enqueue while the test
        /// thread reads.
        /// </summary>
        public ConcurrentQueue<object> Received { get; } = new ConcurrentQueue<object>();

        public static JObject Sign(int id, int subSystem, params string[] modules)
        {
            // SnmpVersion 0 is SnmpVersion.v1. ModuleList is left out entirely when no module
            // strings are given.
            var parameters = new JObject { ["SubSystemId"] = subSystem, ["NTCIP_SnmpVersion"] = 0, ["NTCIP_ReadCommunity"] = "public", ["NTCIP_WriteCommunity"] = "private" };
            if (modules.Length > 0)
            {
                parameters["ModuleList"] = new JArray(modules);
            }
            return new JObject { ["Id"] = id, ["Uid"] = $"sign-{id}", ["Description"] = $"Sign {id}", ["Type"] = "Sign", ["Parameters"] = parameters };
        }

        public T Service<T>() => host.Services.GetRequiredService<T>();

        /// <summary>
        /// Gives null until the cache holds sign 1.
        /// </summary>
        public SignDTO CachedSign(int signId) => Service<IStatusCache>().GetAllSigns().SingleOrDefault(s => s.SignId == signId);

        /// <summary>
        /// The first module of sign 1, once TaskGraphicAndFonts has read it.
        /// </summary>
        public ModuleMultiDTO LoadedModule()
        {
            // The null-conditional chain makes the comparison false while the sign, or its
            // permanent message entries, are missing, so the wait lasts until TaskGraphicAndFonts
            // has filled them.
            WaitFor(() => CachedSign(1)?.Modules[0].Dict_dmsPermanentMsgEntriesPresentOnModule?.Count > 0);
            return CachedSign(1).Modules[0];
        }

        public string Text(string oid) => Module[oid].ToString();

        /// <summary>
        /// Throws InvalidCastException if the simulator holds anything other than an Integer32 at
        /// the OID.
        /// </summary>
        public int Int(string oid) => ((Integer32)Module[oid]).ToInt32();

        public void Set(string oid, int value) => Module[oid] = new Integer32(value);

        public void Set(string oid, string value) => Module[oid] = new OctetString(value);

        public void SendToAdapter(object message) => queues.Send("ntcip-messages", message);

        public T WaitForMessage<T>(Func<T, bool> match)
        {
            T found = default;
            // LastOrDefault takes the newest matching message, so a later status replaces an
            // earlier one once it arrives.
            WaitFor(() => (found = Received.OfType<T>().LastOrDefault(match)) != null);
            return found;
        }

        /// <summary>
        /// A 20 x 20 bitmap in the pictograms folder; its colours follow the seed.
        /// </summary>
        public void Pictogram(string name, int seed)
        {
            using (var bitmap = new Bitmap(20, 20))
            {
                for (int x = 0; x < 20; x++)
                {
                    for (int y = 0; y < 20; y++)
                    {
                        // Red and green run from 0 to 228 in steps of 12 and blue is the seed; a
                        // seed outside 0 to 255 makes FromArgb throw.
                        bitmap.SetPixel(x, y, Color.FromArgb(x * 12, y * 12, seed));
                    }
                }
                bitmap.Save(Path.Combine(Pictograms, name), ImageFormat.Bmp);
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            // Polls every 100 ms until the deadline; the final check passes a condition that
            // became true at the last moment and fails the test otherwise.
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            // The host is stopped before the broker and simulator it uses are disposed, and the
            // folder is deleted last, once nothing writes to it.
            host.StopAsync().Wait();
            host.Dispose();
            queues.Dispose();
            Module.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
