/*
 * Holds one graphic's index, number, name, ID and notUsed flag, with no logic of its own.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public class GraphicData : IGraphicData
    {            
        public int dmsGraphicIndex { get; set; }
        public int dmsGraphicNumber { get; set; }
        public string dmsGraphicName { get; set; }
        public int dmsGraphicID { get; set; }
        public bool notUsed { get; set; }
    }
}
