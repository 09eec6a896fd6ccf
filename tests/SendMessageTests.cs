/*
 * Sends messages to the simulated module, either through the adapter's incoming queue or by
 * calling ProcessMessages directly. The checks cover how named graphics and fonts become table
 * indices, when a graphic is uploaded or reused, how a limited module activates a permanent
 * message, and what happens when a message is already shown, a pictogram is missing or the module
 * does not answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class SendMessageTests
    {
        /// <summary>
        /// The test sets this object to 0, and resending the same message must restore it to 65535.
        /// </summary>
        private const string TimeRemaining = "1.3.6.1.4.1.1206.4.2.3.6.4.0";

        /// <summary>
        /// Puts the MULTI string under parameter "1" of asset sign-1, the same key the displayed
        /// report is read from.
        /// </summary>
        private static List<OperativeStatus> Message(string multiString)
            => new List<OperativeStatus> { new OperativeStatus { AssociatedAsset = "sign-1", Parameters = new List<Parameter> { new Parameter("1", multiString) } } };

        /// <summary>
        /// Scans graphic slots 1 to 4 for those whose column-3 name equals the given name, and
        /// returns "slot status" pairs. For example, "2 4" means slot 2 has that name and column 10
        /// reads 4.
        /// </summary>
        private static string[] GraphicsNamed(AdapterHost host, string name)
            => Enumerable.Range(1, 4).Where(n => host.Text(AdapterHost.GraphicTable + "3." + n) == name).Select(n => $"{n} {host.Int(AdapterHost.GraphicTable + "10." + n)}").ToArray();

        [Fact]
        public void AMessageOnTheIncomingQueueIsShownWithItsGraphicUploadedAndThenReported()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false"))
            {
                host.Pictogram("arrow.bmp", 1);
                host.LoadedModule();

                host.SendToAdapter(new OperativeStatusCollection(Message("[g#arrow.bmp#,1,1][fo#Large|16#]SLOW")));

                // arrow.bmp lands in slot 2 because slot 1 holds logo.bmp, and Large|16 is font 2,
                // giving [g2,1,1][fo2].
                AdapterHost.WaitFor(() => host.Text(AdapterHost.CurrentBuffer) == "[g2,1,1][fo2]SLOW");
                // The uploaded graphic is stored under its file name with the prefix SWM_.
                Assert.Equal(new[] { "2 4" }, GraphicsNamed(host, "SWM_arrow.bmp"));
                // Afterwards the buffer is reported back in the same named form that was sent.
                host.WaitForMessage<OperativeStatusCollection>(c => (string)c.Items[0].Parameters[0].Value == "[g#arrow.bmp#,1,1][fo#Large|16#]SLOW");
            }
        }

        [Fact]
        public void AGraphicOnTheModuleIsUsedWhileItsCrcMatchesTheFile()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var sendMessage = host.Service<ISendMessage>();
                host.Pictogram("arrow.bmp", 1);
                host.LoadedModule();
                sendMessage.ProcessMessages(Message("[g#arrow.bmp#,1,1]SLOW"));

                // The second message finds the graphic already in slot 2 and reuses it, with no
                // new entry.
                sendMessage.ProcessMessages(Message("[g#arrow.bmp#,1,1]FOG"));
                Assert.Equal("[g2,1,1]FOG", host.Text(AdapterHost.CurrentBuffer));
                Assert.Equal(new[] { "2 4" }, GraphicsNamed(host, "SWM_arrow.bmp"));

                // Changing the pictogram's second argument changes the file, so the stored CRC no
                // longer matches and a new slot (3 or 4) is filled. The old entry keeps its name,
                // which is why two entries are counted.
                host.Pictogram("arrow.bmp", 2);
                sendMessage.ProcessMessages(Message("[g#arrow.bmp#,1,1]ICE"));
                Assert.Matches(@"^\[g[34],1,1\]ICE$", host.Text(AdapterHost.CurrentBuffer));
                Assert.Equal(2, GraphicsNamed(host, "SWM_arrow.bmp").Length);
            }
        }

        [Fact]
        public void ALimitedModuleActivatesThePermanentMessageOfItsGraphic()
        {
            using (var host = new AdapterHost(2, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                host.LoadedModule();

                // On a type-2 module the graphic VSLS_2.bmp selects permanent message 2, whose
                // text [fo1]QUEUE ends up in the buffer.
                host.Service<ISendMessage>().ProcessMessages(Message("[g#VSLS_2.bmp#,1,1]"));

                Assert.Equal("[fo1]QUEUE", host.Text(AdapterHost.CurrentBuffer));
                Assert.Equal(host.Int(AdapterHost.MessageTable + "5.2.2"), host.Int(AdapterHost.MessageTable + "5.5.1"));
            }
        }

        [Fact]
        public void AMissingPictogramLeavesTheMessageAsItWasAndRaisesTheAlarm()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var module = host.LoadedModule();

                host.Service<ISendMessage>().ProcessMessages(Message("[g#missing.bmp#,1,1]SLOW"));

                // The buffer keeps the empty text the simulated module started with, because
                // nothing is written when the graphic file cannot be found.
                Assert.Equal("", host.Text(AdapterHost.CurrentBuffer));
                Assert.True(module.alarm_DesiredMessageNotSet_GraphicNotUploaded);
            }
        }

        [Fact]
        public void AMessageAlreadyShownIsRenewedOrActivatedAgainOnAMessageError()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var sendMessage = host.Service<ISendMessage>();
                host.LoadedModule();
                sendMessage.ProcessMessages(Message("[fo#Standard|7#]SLOW"));
                Assert.Equal("[fo1]SLOW", host.Text(AdapterHost.CurrentBuffer));

                // A zero time remaining makes a repeat of the shown message renew it, which sets
                // the time back to 65535.
                host.Set(TimeRemaining, 0);
                sendMessage.ProcessMessages(Message("[fo#Standard|7#]SLOW"));
                Assert.Equal(65535, host.Int(TimeRemaining));

                // Short error status 128 makes the same message be activated again, after which
                // the status reads 0.
                host.Set(AdapterHost.ShortErrorStatus, 128);
                sendMessage.ProcessMessages(Message("[fo#Standard|7#]SLOW"));
                Assert.Equal(0, host.Int(AdapterHost.ShortErrorStatus));
                Assert.Equal(2, host.Int("1.3.6.1.4.1.1206.4.2.3.6.17.0"));
            }
        }

        [Fact]
        public void AMessageTextOrActivationThatTheModuleDoesNotAnswerIsNotReportedSet()
        {
            using (var host = new AdapterHost(1, "--TaskArchive:Enabled=false", "--TaskGraphicAndFonts:Enabled=false", "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                string uri = $"127.0.0.1:{host.Module.Port}";
                // Disposing the simulated module leaves the port unanswered for both calls.
                host.Module.Dispose();
                var log = new StringBuilder();
                var utils = host.Service<IUtils>();

                // The call runs on a separate task because its read-back keeps retrying and would
                // otherwise block the test.
                var setText = Task.Run(() => utils.SetOID_String(uri, SnmpVersion.v1, "public", "private", AdapterHost.MessageTable + "3", 3, 1, "SLOW", "SLOW", out string read, out bool timeout));
                Assert.False(host.Service<IDMSMessage>().ActivateMessage(uri, SnmpVersion.v1, "public", "private", 65535, 128, 1, 3, 0x1234, ref log));
                // the read-back keeps being retried: the text is not taken as set
                Assert.False(setText.IsCompleted && setText.Result);
            }
        }
    }
}
