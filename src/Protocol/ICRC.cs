/*
 * Two 16-bit CRC variants, CCITT-False and X.25, over a byte array, both returned as ushort.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public interface ICRC
    {
        ushort CalculateGraphicCrc16_CCITTFalse(byte[] byteArrayCrc);
        ushort CalculateGraphicCrc16_X25(byte[] byteArrayCrc);
    }
}
