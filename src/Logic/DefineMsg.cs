/*
 * Bundles DefineMessage's CRC and message-number outputs with a flag for whether definition
 * succeeded.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public class DefineMsg
    {
        public ushort MessageCRC { get; set; }
        public int DmsMessageNumberToActivate { get; set; }
        public bool MessageDefined { get; set; }
    }
}
