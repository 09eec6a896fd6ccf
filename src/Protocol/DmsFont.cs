/*
 * Holds one font's index, name and height.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public class DmsFont : IDmsFont
    {  
        public int fontIndex { get; set; } 
        public string fontName { get; set; } = "";
        public int fontHeight { get; set; }
    }
}
