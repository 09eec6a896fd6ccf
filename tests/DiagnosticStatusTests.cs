/*
 * Checks the diagnostic path from end to end: each test starts its own AdapterHost, sets sign
 * objects in the simulator, and waits for the DiagnosticStatusCollection and AssetAlarms messages
 * that the adapter sends. Because the host's tasks are already running when the values are set,
 * the tests wait for a message that meets their condition, not for the first message to arrive.
 */
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class DiagnosticStatusTests
    {
        /// <summary>
        /// Prefix of the sign objects; each test appends the rest of the OID.
        /// </summary>
        private const string Status = "1.3.6.1.4.1.1206.4.2.3.";

        [Fact]
        public void AHealthyModuleIsReportedNormalWithoutAlarms()
        {
            using (var host = new AdapterHost())
            {
                // The first collection is accepted as it is, because an untouched simulator
                // already reads as healthy. The empty alarm check covers only the messages
                // received up to that point.
                var status = host.WaitForMessage<DiagnosticStatusCollection>(c => true).Items.Single();

                Assert.Equal("sign-1", status.AssociatedAsset);
                Assert.Equal((int)WellKnownVariableMessageSignStatusType.Normal, status.Status);
                Assert.Empty(host.Received.OfType<AssetAlarms>());
            }
        }

        [Fact]
        public void TheErrorsTheModuleReportsRaiseAlarms()
        {
            using (var host = new AdapterHost())
            {
                host.Set(Status + "9.6.0", 1);                 // door open
                host.Set(Status + "9.7.36.1.3.1", 65);         // temperature over its high warning
                host.Set(Status + "9.7.19.0", 500);            // pixel failures, 500 of 96 x 48
                host.Set(Status + "6.17.0", 7);                // activation error messageCRC
                host.Set(Status + "9.7.10.0", 2);              // controller error: PROM
                host.Set(Status + "6.1.0", 2);                 // control mode local
                // The four bits combine to 8832.
                host.Set(AdapterHost.ShortErrorStatus, 8192 | 512 | 128 | 32);

                // A snapshot taken on an earlier tick may come from before all the sets, so the
                // wait is for one that includes GEN001.
                var alarms = host.WaitForMessage<AssetAlarms>(a => a.Alarms.Any(alarm => alarm.Code == "GEN001"));
                // Expired is the highest severity, so with errors from several sources the status
                // ends up there.
                var status = host.WaitForMessage<DiagnosticStatusCollection>(c => c.Items[0].Status != (int)WellKnownVariableMessageSignStatusType.Normal);

                Assert.Equal("sign-1", alarms.AssetUid);
                // Each of the six codes appears once, sorted so that the comparison ignores the
                // order in which they were sent.
                Assert.Equal(new[] { "DIA002", "DIA008", "DIA014", "DIA015", "GEN001", "GEN002" }, alarms.Alarms.Select(a => a.Code).OrderBy(c => c));
                Assert.Equal("Temperature sensor Cabinet High Temperature Warning 65 >= 60", alarms.Alarms.Single(a => a.Code == "DIA008").Description);
                Assert.Equal("messageCRC", alarms.Alarms.Single(a => a.Code == "DIA014").Parameters.Single().Value);
                Assert.Equal("Controller error: PROM Error", alarms.Alarms.Single(a => a.Code == "DIA015").Description);
                Assert.Equal((int)WellKnownVariableMessageSignStatusType.Expired, status.Items[0].Status);
            }
        }

        /// <summary>
        /// Against the 96 x 48 = 4608 pixels of the sign, 461 failures are about 10.0 %, 369 about
        /// 8.0 % and 10 about 0.2 %.
        /// </summary>
        [Theory]
        [InlineData(461, "DIA002")]
        [InlineData(369, "DIA006")]
        [InlineData(10, "DIA016")]
        public void PixelFailuresAreGradedByTheirShareOfTheSign(int failedPixels, string code)
        {
            using (var host = new AdapterHost())
            {
                host.Set(Status + "9.7.20.0", failedPixels);
                host.Set(AdapterHost.ShortErrorStatus, 32);

                var alarms = host.WaitForMessage<AssetAlarms>(a => true);

                // Exactly one alarm is expected, the one for this share of failed pixels.
                Assert.Equal(code, alarms.Alarms.Single().Code);
                var status = host.WaitForMessage<DiagnosticStatusCollection>(c => c.Items[0].Status != (int)WellKnownVariableMessageSignStatusType.Normal);
                Assert.Equal((int)WellKnownVariableMessageSignStatusType.Warning, status.Items[0].Status);
            }
        }

        [Fact]
        public void AModuleThatDoesNotAnswerIsReportedUnknown()
        {
            // Points the module at port 9 on loopback, where the simulator is not listening. The
            // graphics and displayed tasks are switched off so that only the diagnostic task tries
            // to reach the module.
            using (var host = new AdapterHost(port => new[] { AdapterHost.Sign(1, 1, "1;127.0.0.1;9;1") }, "--TaskGraphicAndFonts:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var status = host.WaitForMessage<DiagnosticStatusCollection>(c => true).Items.Single();

                Assert.Equal((int)WellKnownVariableMessageSignStatusType.Unknown, status.Status);
            }
        }
    }
}
