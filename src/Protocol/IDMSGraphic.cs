/*
 * SNMP operations on a module's graphic table: reading sizes, entries and CRCs, writing each
 * attribute of an entry, and the composite store and upload steps. Every call is given the module
 * address string, SNMP version and community strings anew. Outputs chain into inputs:
 * GetGraphicDefinitionGeneralInfo yields the max entries and block size that GetDmsGraphicEntries,
 * StoreDmsGraphic and UploadMissingImage take, and GetGraphicsCRCs yields the three CRCs
 * IsGraphicAlreadyStored takes. Several calls append to a caller-owned StringBuilder passed by
 * ref. ModuleMultiDTO.Uri builds an address as IP and port joined by a colon.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// GetDmsGraphicCRC, GetGraphicData, GetGraphicDefinitionGeneralInfo, IsGraphicAlreadyStored
    /// and SelectDmsGraphicEntryToUse take only a read community; every Set call plus
    /// GetDmsGraphicEntries, StoreDmsGraphic and UploadMissingImage also take the write community;
    /// GetGraphicsCRCs, PrepareGraphBlockForCRC and VerifyGraphicCRC take no SNMP arguments.
    /// </summary>
    public interface IDMSGraphic
    {
        /// <summary>
        /// Returns an int for the one entry chosen by dmsGraphicIndex and, unlike most readers
        /// here, has no timeout output.
        /// </summary>
        int GetDmsGraphicCRC(
                string moduleUri,
                SnmpVersion snmpVersion,
                string readCommunity,
                int dmsGraphicIndex
                );

        /// <summary>
        /// The result has the same type as ModuleMultiDTO.Dict_dmsGraphicEntriesPresentOnModule,
        /// keyed by int; dmsGraphicMaxEntries is the value GetGraphicDefinitionGeneralInfo outputs,
        /// and timeout is reported apart from the dictionary.
        /// </summary>
        Dictionary<int, GraphicData> GetDmsGraphicEntries(
            string moduleUri,
            int dmsGraphicMaxEntries,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            string sNMPWriteCommunity,
            out bool timeout,
            ref StringBuilder sb);

        /// <summary>
        /// Reads the entry at indexToRead into separate outputs named like IGraphicData's fields;
        /// dmsGraphicStatus is an int, not EnumDmsGraphicStatus, so comparing needs a cast, e.g. 4
        /// equals (int)EnumDmsGraphicStatus.readyForUse.
        /// </summary>
        void GetGraphicData(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            int indexToRead,
            out string dmsGraphicName,
            out int dmsGraphicStatus,
            out int dmsGraphicIndex,
            out int dmsGraphicNumber,
            out int dmsGraphicID,
            out bool timeout,
            ref StringBuilder sb
            );

        /// <summary>
        /// Memory sizes come out as long, while entry counts and block size are int;
        /// dmsGraphicBlockSize has the same type as ModuleMultiDTO.DmsGraphicBlockSize.
        /// </summary>
        void GetGraphicDefinitionGeneralInfo(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            out int dmsGraphicMaxEntries,
            out int dmsGraphicNumEntries,
            out long dmsGraphicMaxSize,
            out long availableGraphicMemory,
            out int dmsGraphicBlockSize,
            out bool timeout
            );

        /// <summary>
        /// Works from a file location and graphic name rather than a module, producing the three
        /// CRC outputs that IsGraphicAlreadyStored takes in the same order and under the same
        /// names.
        /// </summary>
        void GetGraphicsCRCs(
            string pictogramsFilesLocation,
            string dmsGraphicNameToUse,
            int dmsGraphicIndex,
            int dmsGraphicBlockSize,
            out int calculatedCrc16_X25,
            out int calculatedCrc16_X25BlockFilledWithZero,
            out int calculatedCrcCrc16_CCITTFalse);

        /// <summary>
        /// Has two boolean results, the return value and isCheckProcedureOK, so callers read both.
        /// </summary>
        bool IsGraphicAlreadyStored(
            string moduleUri,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            int dmsGraphicIndex,
            int dmsGraphicNumber,
            string dmsGraphicName,
            int calculatedCrc16_X25,
            int calculatedCrc16_X25BlockFilledWithZero,
            int calculatedCrcCrc16_CCITTFalse,
            out bool isCheckProcedureOK,
            ref StringBuilder sb);

        /// <summary>
        /// Builds a byte array of byteArrayLength from the given index, height, width, transparent
        /// colour and graphic bytes; VerifyGraphicCRC takes such arrays as its block inputs.
        /// </summary>
        byte[] PrepareGraphBlockForCRC(
            int byteArrayLength,
            int dmsGraphicIndex,
            int imageToUploadHeight,
            int imageToUploadWidth,
            byte[] byGraphicTransparentColor,
            byte[] graphicInBytes_Hex
            );

        /// <summary>
        /// listIndexForbiddenForUpload is passed by ref, so one list can carry excluded indices
        /// across calls, and UploadMissingImage takes the same list; the int result is the entry
        /// index to use.
        /// </summary>
        int SelectDmsGraphicEntryToUse(
            string moduleUri,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            Dictionary<int, GraphicData> dict_swmGraphicsPresentOnModule,
            ref List<int> listIndexForbiddenForUpload,
            ref StringBuilder sbLogger);

        bool SetGraphicBlockBitmap(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int blockIndex,
            byte[] byteArrayBlockToSend
            );

        /// <summary>
        /// The height, transparent-enabled, type and width setters share one shape: a requested
        /// value and a desired value passed separately, and the result returned through an out
        /// parameter.
        /// </summary>
        bool SetGraphicHeight(
            string signUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int requestedGraphicHeight,
            int desiredGraphicHeight,
            out int resultGraphicHeight);

        /// <summary>
        /// The name and number setters take one requested value and return the result through out,
        /// with no desired counterpart.
        /// </summary>
        bool SetGraphicName(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            string requestedGraphicName,
            out string resultGraphicName);

        bool SetGraphicNumber(
            string signUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int dmsGraphicNumber,
            out int resultGraphicNumber);

        /// <summary>
        /// Uses EnumDmsGraphicStatus for requested, desired and result values, and is the only
        /// setter here that reports a timeout.
        /// </summary>
        bool SetGraphicStatus(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            EnumDmsGraphicStatus requestedGraphicStatus,
            EnumDmsGraphicStatus desiredGraphicStatus,
            out EnumDmsGraphicStatus resultGraphicStatus,
            out bool timeout);

        /// <summary>
        /// The colour arrives as raw bytes, the same byGraphicTransparentColor form that
        /// PrepareGraphBlockForCRC takes.
        /// </summary>
        bool SetGraphicTransparentColor(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            byte[] byGraphicTransparentColor
            );

        bool SetGraphicTransparentEnabled(
            string signUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int requestedGraphicTransparentEnabled,
            int desiredGraphicTransparentEnabled,
            out int resultGraphicTransparentEnabled);

        bool SetGraphicType(
            string signUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int requestedGraphicType,
            int desiredGraphicType,
            out int resultGraphicType);

        bool SetGraphicWidth(
            string signUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            int dmsGraphicIndex,
            int requestedGraphicWidth,
            int desiredGraphicWidth,
            out int resultGraphicWidth);

        /// <summary>
        /// Takes an Image plus an index and number chosen beforehand, returns bool, and reports the
        /// CRC it calculated and any timeout; bypassCrc and simulatedMode match
        /// SendMessageServiceConfig's BypassCrc and SimulatedMode flags.
        /// </summary>
        bool StoreDmsGraphic(
            string moduleUri,
            SnmpVersion snmpVersion,
            string sNMPReadCommunity,
            string sNMPWriteCommunity,
            string dmsGraphicName,
            Image imageToUpload,
            int dmsGraphicIndexToUse,
            int dmsGraphicNumberToUse,
            int dmsGraphicBlockSize,
            bool bypassCrc,
            out int calculatedCRC,
            ref StringBuilder sbLogger,
            bool simulatedMode,
            out bool timeout);

        /// <summary>
        /// Combines entry selection and storage for one named graphic; the MULTI string, the
        /// forbidden-index list and dmsGraphicIndexToUse are all passed by ref, so the call can
        /// change them for the caller, and a GraphicData is returned.
        /// </summary>
        GraphicData UploadMissingImage(
            int signId,
            int moduleId,
            string moduleUri,
            SnmpVersion snmpVersion,
            string snmpReadCommunity,
            string snmpWriteCommunity,
            string pictogramsFilesLocation,
            string dmsGraphicNameToUse,
            int dmsGraphicBlockSize,
            Dictionary<int, GraphicData> dict_dmsGraphicsPresentOnModule,
            bool bypassCrc,
            ref string strMultiStringToBeResolved,
            ref List<int> listIndexForbiddenForUpload,
            ref StringBuilder sbLogger,
            bool simulatedMode,
            out bool timeout,
            ref int dmsGraphicIndexToUse);

        /// <summary>
        /// Takes the plain and zero-filled block forms, the CRC to compare and bypassCrc, and
        /// outputs the calculated CRC plus a string naming the algorithm used.
        /// </summary>
        bool VerifyGraphicCRC(
            byte[] graphBlock,
            byte[] graphBlockFilledWithZero,
            int dmsGraphicCrc,
            bool bypassCrc,
            out int calculatedCrc,
            out string algoUsed,
            ref StringBuilder sbLogger);
    }
}
