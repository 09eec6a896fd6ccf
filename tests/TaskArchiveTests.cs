/*
 * Starts the adapter with subsystems 1 and 3 configured, lets the archive task load the signs, and
 * checks which signs reach the status cache. It also checks how each module string is turned into
 * an id, a URI and a module type.
 */
using System.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class TaskArchiveTests
    {
        [Fact]
        public void LoadsTheSignsOfTheConfiguredSubSystemsWithTheirModules()
        {
            // Sign 5 is in subsystem 1 with valid modules, but a negative SNMP version, so it must
            // be left out.
            var negativeSnmpVersion = AdapterHost.Sign(5, 1, "1;127.0.0.1;161;1");
            negativeSnmpVersion["Parameters"]["NTCIP_SnmpVersion"] = -1;
            // The factory receives the simulated module's port, so sign 1's modules point at it.
            using (var host = new AdapterHost(
                port => new[]
                {
                    AdapterHost.Sign(1, 1, $"1;127.0.0.1;{port};1", $"2;127.0.0.1;{port};2"),
                    AdapterHost.Sign(2, 3, "7;127.0.0.1;1161"),
                    AdapterHost.Sign(3, 2, "1;127.0.0.1;161;1"),
                    AdapterHost.Sign(4, 1),
                    negativeSnmpVersion
                },
                "--TaskArchive:SubSystemIdList:0=1", "--TaskArchive:SubSystemIdList:1=3",
                "--TaskGraphicAndFonts:Enabled=false", "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                // Signs are loaded in the background, so the test waits until sign 2 appears in
                // the cache.
                AdapterHost.WaitFor(() => host.CachedSign(2) != null);

                var signs = host.Service<Config.IStatusCache>().GetAllSigns().OrderBy(s => s.SignId).ToList();
                // Sign 3 falls outside the listed subsystems by its second argument, and sign 4
                // has no modules, so only 1 and 2 remain.
                Assert.Equal(new[] { 1, 2 }, signs.Select(s => s.SignId));
                Assert.Equal("sign-1", signs[0].Uid);
                // A module string "id;host;port;type" becomes the id, a host:port URI and the type
                // from the fourth field.
                Assert.Equal(new[] { $"1 127.0.0.1:{host.Module.Port} 1", $"2 127.0.0.1:{host.Module.Port} 2" },
                    signs[0].Modules.Select(m => $"{m.ModuleId} {m.Uri} {m.SignModuleType}"));
                // A module string without a fourth field gets type 0.
                Assert.Equal("7 127.0.0.1:1161 0", signs[1].Modules.Select(m => $"{m.ModuleId} {m.Uri} {m.SignModuleType}").Single());
            }
        }
    }
}
