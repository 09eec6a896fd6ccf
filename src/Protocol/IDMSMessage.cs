/*
 * SNMP message operations for a module: defining a MULTI string as a message, activating it,
 * reading message tables and fonts, and setting time remaining and priority. DefineMessage outputs
 * the CRC and message number that ActivateMessage takes, the same pair DefineMsg holds. Each call
 * takes the module address, SNMP version and at least a read community.
 */
using System.Collections.Generic;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Only GetDmsFonts has a timeout output; ActivateMessage, DefineMessage and
    /// SetDmsMessageTimeRemaining return bool.
    /// </summary>
    public interface IDMSMessage
    {
        /// <summary>
        /// Action: activateMessage
        /// </summary>
        /// <returns>attiva messaggio sul modulo</returns>
        bool ActivateMessage(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int messageDuration,
            int messagePriority,
            int dmsMessageNumberToActivate,
            int memoryType,
            ushort CRC,
            ref StringBuilder sbLog);

        /// <summary>
        /// Set messages max priority for packed comands messages
        /// </summary>
        void CheckAndSolveMaxPrioIssue(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int signManagerMessagePriority,
            ref StringBuilder sbLog);
        
        /// <summary>
        /// Owner, runtime priority and duration have the types of NTCIP1203Config's MessageOwner,
        /// MessagePriority and MessageDuration; messageCRC comes back as ushort, the type
        /// ActivateMessage's CRC parameter expects.
        /// </summary>
        bool DefineMessage(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            string strSignMessageMULTIString,
            string messageOwner,
            int runTimePriority,
            int messageDuration,
            bool bypassCrc,
            out ushort messageCRC,
            out int dmsMessageNumberToActivate,
            ref StringBuilder sbLog);
        
        /// <summary>
        /// Returns the same dictionary type as ModuleMultiDTO.Dict_dmsFontsPresentOnModule.
        /// </summary>
        Dictionary<int, DmsFont> GetDmsFonts(
            string moduleUri,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            out bool timeout);        

        /// <summary>
        /// Takes the memory type as EnumDmsMessageMemoryType, whereas ActivateMessage takes a plain
        /// int; passing the enum there needs an explicit cast, e.g.
        /// (int)EnumDmsMessageMemoryType.changeable gives 3.
        /// </summary>
        void GetDmsMessageData(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            EnumDmsMessageMemoryType memoryType,
            int indexToRead,
            out string dmsMessageMultiString,
            out string dmsMessageOwner,
            out int dmsMessageRunTimePriority,
            out int dmsMessageBeacon,
            out int dmsMessagePixelService,
            out int dmsMessageCRC);

        /// <summary>
        /// The result type matches ModuleMultiDTO.Dict_dmsPermanentMsgEntriesPresentOnModule; the
        /// call takes the write community too but has no timeout output.
        /// </summary>
        Dictionary<int, MessageData> GetDmsPermanentMessageEntries(
            string moduleUri,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            string sNMPWriteCommunity);

        void GetFont(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            int indexToRead,
            out string dmsFontName,
            out int dmsFontHeight);        

        bool SetDmsMessageTimeRemaining(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int minutes);
    }
}
