/*
 * Graphics and fonts work per SignDTO or for all panels at once; the check and load calls return
 * bool.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public interface IGraphicsAndFonts
    {
        void GetGraphicsAndFontsAllPanels();
        void GetGraphicAndFonts(SignDTO sign);
        bool CheckWorkingDmsGraphicEntriesOnModules(SignDTO sign);
        bool LoadFontsOnModules(SignDTO sign);
    }
}
