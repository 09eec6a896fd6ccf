/*
 * Computes CRC-16 checksums of a byte array in the X25 and CCITT-False variants and returns each
 * as an unsigned 16-bit value.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    using System;
    using System.Linq;
    using Nito.HashAlgorithms;

    /// <inheritdoc/>
    public class CRC : ICRC
    {
        /// <inheritdoc/>
        public ushort CalculateGraphicCrc16_X25(byte[] byteArrayCrc)
        {
            ushort result;

            try
            {
                // The hash bytes are reversed before BitConverter reads them, so their byte order
                // is swapped relative to the CCITT-False method.
                result = (ushort)BitConverter.ToInt16(CRC16.Definition.X25.Create().ComputeHash(byteArrayCrc).Reverse().ToArray(), 0);
            }
            catch (Exception)
            {
                // Any exception, such as a null array, makes the method return 0.
                result = 0;
            }

            return result;
        }

        /// <inheritdoc/>
        public ushort CalculateGraphicCrc16_CCITTFalse(byte[] byteArrayCrc)
        {
            ushort result;

            try
            {
                // Unlike X25, the hash bytes are read in the order ComputeHash returns them.
                result = (ushort)BitConverter.ToInt16(CRC16.Definition.CcittFalse.Create().ComputeHash(byteArrayCrc), 0);
            }
            catch (Exception)
            {
                result = 0;
            }

            return result;
        }
    }
}
