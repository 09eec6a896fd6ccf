/*
 * Loads one module with the displayed-status task disabled, then checks the graphic, font and
 * permanent message dictionaries read from its tables.
 */
using System.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class GraphicsAndFontsTests
    {
        [Fact]
        public void ReadsEachModulesGraphicEntriesFontsAndPermanentMessages()
        {
            using (var host = new AdapterHost(1, "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var module = host.LoadedModule();

                // Slots 2 to 4 have no name and are marked unused. Sorting by index keeps the
                // expected order independent of the dictionary's order.
                Assert.Equal(new[] { "1 logo.bmp False", "2  True", "3  True", "4  True" },
                    module.Dict_dmsGraphicEntriesPresentOnModule.Values.OrderBy(g => g.dmsGraphicIndex).Select(g => $"{g.dmsGraphicIndex} {g.dmsGraphicName} {g.notUsed}"));
                // the SWM_ entry left modifying has been freed on the module
                Assert.Equal(1, host.Int(AdapterHost.GraphicTable + "10.4"));
                // Fonts and messages are compared without sorting, so their dictionaries must
                // enumerate in index order.
                Assert.Equal(new[] { "1 Standard 7", "2 Large 16" },
                    module.Dict_dmsFontsPresentOnModule.Select(f => $"{f.Key} {f.Value.fontName} {f.Value.fontHeight}"));
                Assert.Equal(new[] { "1 [fo1]SLOW", "2 [fo1]QUEUE", "3 [g1,1,1]" },
                    module.Dict_dmsPermanentMsgEntriesPresentOnModule.Select(m => $"{m.Key} {m.Value.dmsMessageMultiString}"));
            }
        }
    }
}
