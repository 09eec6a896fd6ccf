/*
 * Identity fields of a graphic entry plus a notUsed flag, all settable.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public interface IGraphicData
    {
        int dmsGraphicID { get; set; }
        int dmsGraphicIndex { get; set; }
        string dmsGraphicName { get; set; }
        int dmsGraphicNumber { get; set; }
        bool notUsed { get; set; }
    }
}
