/*
 * Font entry: index, height and name, all settable.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public interface IDmsFont
    {
        int fontIndex { get; set; }
        int fontHeight { get; set; }
        string fontName { get; set; }
    }
}
