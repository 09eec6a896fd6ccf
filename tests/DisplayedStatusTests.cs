/*
 * Checks how the adapter reports what a module displays. The current buffer is read from the
 * simulated module and sent as an OperativeStatusCollection whose numeric graphic and font
 * references are replaced by their names. A report is sent when the text changes, and again when
 * the refresh interval has passed. A module built with type 2 reports the permanent message in its
 * buffer as a graphic instead.
 */
using System.Linq;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class DisplayedStatusTests
    {
        /// <summary>
        /// Reads parameter "1" of the only status item, so it throws unless the collection holds
        /// exactly one item with exactly one such parameter.
        /// </summary>
        private static string Displayed(OperativeStatusCollection collection) => (string)collection.Items.Single().Parameters.Single(p => p.Key == "1").Value;

        [Fact]
        public void ReportsTheCurrentMessageWithItsGraphicsAndFontsNamedWhenItChanges()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false"))
            {
                host.LoadedModule();
                host.Set(AdapterHost.CurrentBuffer, "[g1,1,1][fo2]HELLO");

                var first = host.WaitForMessage<OperativeStatusCollection>(c => Displayed(c).EndsWith("HELLO"));
                Assert.Equal("sign-1", first.Items.Single().AssociatedAsset);
                // Graphic index 1 is named logo.bmp on the module, and font 2 is Large with height
                // 16, so [g1,1,1][fo2] becomes the named form shown here.
                Assert.Equal("[g#logo.bmp#,1,1][fo#Large|16#]HELLO", Displayed(first));

                // unchanged and within the refresh interval: nothing more is sent
                Thread.Sleep(2500);
                // Assert.Single fails if a second HELLO report arrived during the wait.
                Assert.Single(host.Received.OfType<OperativeStatusCollection>(), c => Displayed(c).EndsWith("HELLO"));

                host.Set(AdapterHost.CurrentBuffer, "[fo1]BYE");
                Assert.Equal("[fo#Standard|7#]BYE", Displayed(host.WaitForMessage<OperativeStatusCollection>(c => Displayed(c).EndsWith("BYE"))));
            }
        }

        [Fact]
        public void AnUnchangedMessageIsSentAgainOnceTheRefreshIntervalHasPassed()
        {
            // An interval of 0 lets an unchanged buffer be resent on every cycle, so three reports
            // arrive without any change to the module.
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:IntervalRefreshDisplayedStatus=0"))
            {
                host.LoadedModule();

                AdapterHost.WaitFor(() => host.Received.OfType<OperativeStatusCollection>().Count() >= 3);
            }
        }

        [Fact]
        public void ALimitedModuleReportsItsPermanentMessageAsItsGraphic()
        {
            using (var host = new AdapterHost(2, "--TaskDiagnostic:Enabled=false"))
            {
                host.LoadedModule();
                host.Set(AdapterHost.CurrentBuffer, "[fo1]QUEUE");

                // Permanent message 2 holds [fo1]QUEUE, and the expected graphic name carries that
                // same number 2.
                host.WaitForMessage<OperativeStatusCollection>(c => Displayed(c) == "[g#VSLS_2.bmp#,1,1]");
            }
        }
    }
}
