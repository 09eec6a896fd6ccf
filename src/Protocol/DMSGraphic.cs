/*
 * Manages the graphic table of a sign module over SNMP through IUtils, and checks uploaded images
 * with the CRC-16 routines of ICRC. GetGraphicDefinitionGeneralInfo reads the table-wide limits,
 * and GetDmsGraphicEntries walks the rows one by one through GetGraphicData to build a dictionary
 * of free and occupied slots. UploadMissingImage is the upload entry point. It takes a slot from
 * SelectDmsGraphicEntryToUse and hands it to StoreDmsGraphic, which switches the row to modifying,
 * writes its attributes and pixel blocks, switches it to readyForUse and compares the ID the sign
 * reports with locally computed CRCs. Graphics written here carry an "SWM_" name prefix, and only
 * rows with that prefix are released or reclaimed. The only state kept between calls is held by
 * the caller: the StringBuilder logs, the slot dictionary and the list of forbidden indices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Holds no state besides the two injected helpers; every public method except the CRC and
    /// block-preparation helpers sends SNMP requests to the module named by its URI argument.
    /// </summary>
    public class DMSGraphic : IDMSGraphic
    {
        /// <summary>
        /// SNMP access and hex/byte conversion helper; every get, set and string-to-bytes step in
        /// this class goes through it.
        /// </summary>
        private readonly IUtils utils;
        /// <summary>
        /// Computes the CRC-16 X25 and CCITT-False values that are compared with the dmsGraphicID
        /// read from the sign.
        /// </summary>
        private readonly ICRC crc;

        /// <summary>
        /// Both dependencies are required up front, so a missing one fails here and not in the
        /// middle of an upload.
        /// </summary>
        public DMSGraphic(IUtils utils, ICRC crc)
        {
            this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
            this.crc = crc ?? throw new ArgumentNullException(nameof(crc));
        }
        /// <summary>
        /// Reads five scalar objects under the graphic definition branch in one request and parses
        /// them into the outputs (.1.0 max entries, .2.0 current entries, .3.0 max size, .4.0
        /// available memory, .5.0 block size). On a null reply, a timeout, a null value or a parse
        /// failure every numeric output is -1, so callers test for -1 and never see a partial set.
        /// Exceptions are swallowed, and timeout is whatever the helper reported.
        /// </summary>
        public void GetGraphicDefinitionGeneralInfo(string moduleUri,
                                                             SnmpVersion snmpVersion,
                                                            string readCommunity,
                                                            out int dmsGraphicMaxEntries,
                                                            out int dmsGraphicNumEntries,
                                                            out long dmsGraphicMaxSize,
                                                            out long availableGraphicMemory,
                                                            out int dmsGraphicBlockSize,
                                                            out bool timeout)
        {
            // These -1 sentinels are what every early return leaves behind.
            timeout = false;
            dmsGraphicMaxEntries = -1;
            dmsGraphicNumEntries = -1;
            dmsGraphicMaxSize = -1;
            availableGraphicMemory = -1;
            dmsGraphicBlockSize = -1;

            try
            {
                var graphicDefinitionOID = "1.3.6.1.4.1.1206.4.2.3.10";
                List<string> ListOID = new List<string>();
                ListOID.Add($"{graphicDefinitionOID}.1.0"); //"1.3.6.1.4.1.1206.4.2.3.10.1.0");
                ListOID.Add($"{graphicDefinitionOID}.2.0"); // "1.3.6.1.4.1.1206.4.2.3.10.2.0");
                ListOID.Add($"{graphicDefinitionOID}.3.0"); //"1.3.6.1.4.1.1206.4.2.3.10.3.0");
                ListOID.Add($"{graphicDefinitionOID}.4.0"); //"1.3.6.1.4.1.1206.4.2.3.10.4.0");
                ListOID.Add($"{graphicDefinitionOID}.5.0"); //"1.3.6.1.4.1.1206.4.2.3.10.5.0");

                Dictionary<string, string> dict_KeyOidValueOid;
                // The index argument is null here, so the reply keys are the OIDs exactly as
                // listed with their ".0" suffix; GetGraphicData passes a row index instead and
                // looks up keys with ".index" appended.
                utils.GetOIDs(moduleUri, snmpVersion, readCommunity, ListOID, null, null, out dict_KeyOidValueOid, out timeout);
                if (dict_KeyOidValueOid == null || timeout == true)
                    return;

                try
                {
                    // Any null value ends the method with all outputs still -1; an exception from
                    // a missing key is swallowed here and control goes on to the parse step.
                    if (dict_KeyOidValueOid[$"{graphicDefinitionOID}.1.0"] == null
                        || dict_KeyOidValueOid[$"{graphicDefinitionOID}.2.0"] == null
                        || dict_KeyOidValueOid[$"{graphicDefinitionOID}.3.0"] == null
                        || dict_KeyOidValueOid[$"{graphicDefinitionOID}.4.0"] == null
                        || dict_KeyOidValueOid[$"{graphicDefinitionOID}.5.0"] == null)
                        return;
                }
                catch (Exception ex) { }

                // The TryParse chain short-circuits. If max entries parses as 40 but block size is
                // "abc", the last parse fails and the block below resets all five outputs,
                // including the 40 already written.
                if (Int32.TryParse(dict_KeyOidValueOid[$"{graphicDefinitionOID}.1.0"], out dmsGraphicMaxEntries) == false
                    || Int32.TryParse(dict_KeyOidValueOid[$"{graphicDefinitionOID}.2.0"], out dmsGraphicNumEntries) == false
                    || Int64.TryParse(dict_KeyOidValueOid[$"{graphicDefinitionOID}.3.0"], out dmsGraphicMaxSize) == false
                    || Int64.TryParse(dict_KeyOidValueOid[$"{graphicDefinitionOID}.4.0"], out availableGraphicMemory) == false
                    || Int32.TryParse(dict_KeyOidValueOid[$"{graphicDefinitionOID}.5.0"], out dmsGraphicBlockSize) == false
                    )
                {
                    dmsGraphicMaxEntries = -1;
                    dmsGraphicNumEntries = -1;
                    dmsGraphicMaxSize = -1;
                    availableGraphicMemory = -1;
                    dmsGraphicBlockSize = -1;
                }
            }
            catch (Exception ex)
            {
            }

            return;
        }

        /// <summary>
        /// Reads one row of the graphic table at indexToRead: column .6.1.3 into the name, .6.1.10
        /// into the status, .6.1.1 into the index, .6.1.2 into the number and .6.1.7 into the ID.
        /// Reply keys are the column OID plus "." plus the index, so row 3's name is looked up as
        /// "...10.6.1.3.3". Failure leaves a null name and -1 numbers, and exception text is added
        /// to sb. Callers test all five values against these sentinels before using the row.
        /// </summary>
        public void GetGraphicData(string moduleUri,
                                         SnmpVersion snmpVersion,
                                        string readCommunity,
                                        int indexToRead,
                                        out string dmsGraphicName,
                                        out int dmsGraphicStatus,
                                        out int dmsGraphicIndex,
                                        out int dmsGraphicNumber,
                                        out int dmsGraphicID,
                                        out bool timeout,
                                        ref StringBuilder sb)
        {
            // Sentinel values that GetDmsGraphicEntries, IsGraphicAlreadyStored and
            // SelectDmsGraphicEntryToUse check for.
            timeout = false;
            dmsGraphicName = null;
            dmsGraphicStatus = -1;
            dmsGraphicIndex = -1;
            dmsGraphicNumber = -1;
            dmsGraphicID = -1;

            try
            {
                var graphicDefinitionOID = "1.3.6.1.4.1.1206.4.2.3.10";
                List<string> ListOID = new List<string>();
                ListOID.Add($"{graphicDefinitionOID}.6.1.3"); //"1.3.6.1.4.1.1206.4.2.3.10.6.1.3");
                ListOID.Add($"{graphicDefinitionOID}.6.1.10"); //"1.3.6.1.4.1.1206.4.2.3.10.6.1.10");
                ListOID.Add($"{graphicDefinitionOID}.6.1.1"); //"1.3.6.1.4.1.1206.4.2.3.10.6.1.1");
                ListOID.Add($"{graphicDefinitionOID}.6.1.2"); //"1.3.6.1.4.1.1206.4.2.3.10.6.1.2");
                ListOID.Add($"{graphicDefinitionOID}.6.1.7"); //"1.3.6.1.4.1.1206.4.2.3.10.6.1.7");

                Dictionary<string, string> dict_KeyOidValueOid;
                // Passing indexToRead makes the helper address the row instance of each column,
                // which matches the key format used in the lookups below.
                utils.GetOIDs(moduleUri, snmpVersion, readCommunity, ListOID, null, indexToRead, out dict_KeyOidValueOid, out timeout);

                if (dict_KeyOidValueOid == null || timeout == true)
                    return;

                try
                {
                    // Returns with the sentinels if any column came back null. A missing key
                    // throws, which is only logged, and control reaches the reads below.
                    if (dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.3", indexToRead)] == null
                            || dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.10", indexToRead)] == null
                            || dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.1", indexToRead)] == null
                            || dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.2", indexToRead)] == null
                            || dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.7", indexToRead)] == null
                        )
                        return;
                }
                catch (Exception ex)
                {
                    sb.AppendLine(string.Format("exception here: {0}-{1}", ex.Message, ex.InnerException));
                }

                // The name is taken before the numbers are parsed, so the reset block below also
                // clears it, keeping the row all-or-nothing.
                dmsGraphicName = dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.3", indexToRead)];

                // Each column is parsed in turn, and the first failure stops the chain. For
                // example, a status of "4" that parses is still reset to -1 when the ID column is
                // not numeric.
                if (Int32.TryParse(dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.10", indexToRead)], out dmsGraphicStatus) == false
                    || Int32.TryParse(dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.1", indexToRead)], out dmsGraphicIndex) == false
                    || Int32.TryParse(dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.2", indexToRead)], out dmsGraphicNumber) == false
                    || Int32.TryParse(dict_KeyOidValueOid[String.Format("{0}.{1}", $"{graphicDefinitionOID}.6.1.7", indexToRead)], out dmsGraphicID) == false)
                {
                    dmsGraphicName = null;
                    dmsGraphicStatus = -1;
                    dmsGraphicIndex = -1;
                    dmsGraphicNumber = -1;
                    dmsGraphicID = -1;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers only see the sentinel
                // outputs.
                sb.AppendLine(string.Format("GetGraphicData: ex: {0} - {1}", ex.Message, ex.InnerException));
            }
            return;
        }

        /// <summary>
        /// Scans rows 1 to dmsGraphicMaxEntries with one GetGraphicData call each and returns the
        /// usable slots keyed by the index read back from the sign. notUsed rows become
        /// placeholders with notUsed = true, and readyForUse or inUse rows become full entries with
        /// a cleaned-up name. "SWM_" rows stuck in modifying or calculatingID are first released to
        /// notUsed. Rows with other statuses or unreadable columns are left out. timeout holds only
        /// the value from the last call that set it. A max of -1 or 0 runs no iteration and returns
        /// an empty dictionary.
        /// </summary>
        public Dictionary<int, GraphicData> GetDmsGraphicEntries(string moduleUri,
                                                                 int dmsGraphicMaxEntries,
                                                                 SnmpVersion snmpVersion,
                                                                 string sNMPReadCommunity,
                                                                 string sNMPWriteCommunity,
                                                                 out bool timeout, ref StringBuilder sb)
        {
            timeout = false;

            // Keys are the dmsGraphicIndex values the sign reports, not the loop counter.
            Dictionary<int, GraphicData> graphicDictionary = new Dictionary<int, GraphicData>();

            try
            {
                // Row indexes are 1-based, so the last row read is dmsGraphicMaxEntries itself.
                for (int indexToRead = 1; indexToRead <= dmsGraphicMaxEntries; indexToRead++)
                {
                    string dmsGraphicName = "";
                    int dmsGraphicStatus = -1;
                    int dmsGraphicIndex = -1;
                    int dmsGraphicNumber = -1;
                    int dmsGraphicID = -1;

                    GetGraphicData(moduleUri, snmpVersion, sNMPReadCommunity, indexToRead, out dmsGraphicName,
                                    out dmsGraphicStatus, out dmsGraphicIndex, out dmsGraphicNumber, out dmsGraphicID, out timeout, ref sb);

                    // A row is used only when all five columns parsed and the read did not time
                    // out.
                    if (dmsGraphicName != null && dmsGraphicStatus != -1 && dmsGraphicIndex != -1 && dmsGraphicNumber != -1 && dmsGraphicID != -1 && !timeout)
                    {
                        //non usato, e' uno SWM_: lo metto free con set uno a uno
                        if (dmsGraphicName.StartsWith("SWM_") && (dmsGraphicStatus == (int)EnumDmsGraphicStatus.modifying || dmsGraphicStatus == (int)EnumDmsGraphicStatus.calculatingID))
                        {
                            // Requests notUsedReq and expects notUsed. After this,
                            // dmsGraphicStatus still holds the old modifying or calculatingID
                            // value, so neither of the two branches below matches, and only this
                            // block can add the slot, and only when the status change succeeded.
                            EnumDmsGraphicStatus updatedGraphicStatus;
                            var resultStatus = SetGraphicStatus(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity,
                                    dmsGraphicIndex, EnumDmsGraphicStatus.notUsedReq,
                                     EnumDmsGraphicStatus.notUsed, out updatedGraphicStatus, out timeout);

                            if (resultStatus == true)
                            {
                                GraphicData graphicData = new GraphicData();
                                graphicData.dmsGraphicIndex = dmsGraphicIndex;
                                graphicData.dmsGraphicNumber = 0;
                                graphicData.dmsGraphicName = "";
                                graphicData.dmsGraphicID = -1;
                                graphicData.notUsed = true;

                                // Dictionary.Add throws on a duplicate key. That would happen if
                                // two rows reported the same dmsGraphicIndex, and the catch below
                                // turns it into the wrapping exception.
                                graphicDictionary.Add(dmsGraphicIndex, graphicData);
                            }
                        }

                        // A free slot: a placeholder with number 0, an empty name and ID -1, which
                        // SelectDmsGraphicEntryToUse treats as a first-choice candidate.
                        if (dmsGraphicStatus == (int)EnumDmsGraphicStatus.notUsed) //STATUS EMPTY
                        {
                            GraphicData graphicData = new GraphicData();
                            graphicData.dmsGraphicIndex = dmsGraphicIndex;
                            graphicData.dmsGraphicNumber = 0;
                            graphicData.dmsGraphicName = "";
                            graphicData.dmsGraphicID = -1;
                            graphicData.notUsed = true;

                            graphicDictionary.Add(dmsGraphicIndex, graphicData);
                        }

                        // Occupied rows. The stored name is the cleaned-up form, so "SWM_logo_bmp"
                        // from the sign is kept as "logo.bmp".
                        if (dmsGraphicStatus == (int)EnumDmsGraphicStatus.readyForUse || dmsGraphicStatus == (int)EnumDmsGraphicStatus.inUse)
                        {
                            dmsGraphicName = AdjustGraphicNameAndExtension(dmsGraphicName);

                            // Guards against an index already added by an earlier row, since Add
                            // would throw on it.
                            if (graphicDictionary.ContainsKey(dmsGraphicIndex) == false)
                            {
                                GraphicData graphicData = new GraphicData();
                                graphicData.dmsGraphicIndex = dmsGraphicIndex;
                                graphicData.dmsGraphicNumber = dmsGraphicNumber;
                                graphicData.dmsGraphicName = dmsGraphicName;
                                graphicData.dmsGraphicID = dmsGraphicID;
                                graphicData.notUsed = false;

                                graphicDictionary.Add(dmsGraphicIndex, graphicData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including one from the status reset, becomes a new exception that
                // carries the message and inner exception text; the dictionary built so far is
                // discarded.
                throw new Exception(string.Format("GetDmsGraphicEntries(): {0}: {1}", ex.Message, ex.InnerException));
            }

            return graphicDictionary;
        }

        /// <summary>
        /// Turns a name as stored on the sign into a file-style name. Each Replace affects every
        /// occurrence, not only the prefix or suffix. For example, "SWM_arrow_bmp" becomes
        /// "arrow_bmp" and then "arrow.bmp", and "SWM_a_bmp_bmp" becomes "a.bmp.bmp". A name
        /// without the prefix or either suffix is returned unchanged.
        /// </summary>
        private static string AdjustGraphicNameAndExtension(string dmsGraphicName)
        {
            dmsGraphicName = dmsGraphicName.Replace("SWM_", "");

            if (dmsGraphicName.EndsWith("_bmp"))
            {
                dmsGraphicName = dmsGraphicName.Replace("_bmp", ".bmp");
            }

            if (dmsGraphicName.EndsWith("_BMP"))
            {
                dmsGraphicName = dmsGraphicName.Replace("_BMP", ".BMP");
            }

            return dmsGraphicName;
        }

        /// <summary>
        /// Checks whether the row at dmsGraphicIndex already holds the wanted image. It returns
        /// true only when the cleaned-up name matches dmsGraphicName, the number matches, the
        /// status is readyForUse or inUse, and the sign's ID equals one of the three CRCs that
        /// GetGraphicsCRCs computed from the file. isCheckProcedureOK is false only when the row
        /// could not be read or an exception occurred, so false with OK = true means the graphic is
        /// there but different, or absent.
        /// </summary>
        public bool IsGraphicAlreadyStored(string moduleUri,
                                            SnmpVersion snmpVersion,
                                            string sNMPReadCommunity,
                                            int dmsGraphicIndex,
                                            int dmsGraphicNumber,
                                            string dmsGraphicName,
                                            int calculatedCrc16_X25,
                                            int calculatedCrc16_X25BlockFilledWithZero,
                                            int calculatedCrcCrc16_CCITTFalse,
                                            out bool isCheckProcedureOK,
                                            ref StringBuilder sb)
        {
            bool alreadyStored = false;
            isCheckProcedureOK = true;

            string dmsGraphicNameRead = "";
            int dmsGraphicStatus = -1;
            int dmsGraphicIndexRead = -1;
            int dmsGraphicNumberRead = -1;
            int dmsGraphicIDRead = -1;

            try
            {
                // Reuses the row reader; its timeout output is not looked at here, because the
                // sentinel check covers a failed read.
                GetGraphicData(moduleUri, snmpVersion, sNMPReadCommunity, dmsGraphicIndex, out dmsGraphicNameRead,
                                out dmsGraphicStatus, out dmsGraphicIndexRead, out dmsGraphicNumberRead, out dmsGraphicIDRead, out bool timeout, ref sb);

                // An unreadable row means nothing can be concluded, which is reported through
                // isCheckProcedureOK rather than as a mismatch.
                if (dmsGraphicNameRead == null || dmsGraphicStatus == -1
                       || dmsGraphicIndexRead == -1 || dmsGraphicNumberRead == -1 || dmsGraphicIDRead == -1)
                {
                    isCheckProcedureOK = false;
                    return false;
                }

                // The name read back loses its "SWM_" prefix and gets ".bmp", so dmsGraphicName
                // must be given in that plain file form, e.g. "arrow.bmp".
                dmsGraphicNameRead = AdjustGraphicNameAndExtension(dmsGraphicNameRead);

                if (dmsGraphicName == dmsGraphicNameRead)
                {
                    if (dmsGraphicNumber == dmsGraphicNumberRead)
                    {
                        if (dmsGraphicStatus == (int)EnumDmsGraphicStatus.readyForUse || dmsGraphicStatus == (int)EnumDmsGraphicStatus.inUse) //EMPTY STATUS HERE CRC = 0, CANNOT VERIFY
                        {
                            // The same three CRC variants that VerifyGraphicCRC tries after an
                            // upload, so a graphic accepted then is recognised here.
                            if (dmsGraphicIDRead == calculatedCrc16_X25 || dmsGraphicIDRead == calculatedCrc16_X25BlockFilledWithZero || dmsGraphicIDRead == calculatedCrcCrc16_CCITTFalse)
                            {
                                alreadyStored = true;
                            }
                            else
                            {
                                // The name matches but the content does not; this is logged and
                                // the method returns false with the check still marked OK.
                                sb.AppendLine($"IsGraphicAlreadyStored(). moduleUri: {moduleUri}. Desired graphic match the name {dmsGraphicName} but not the CRC (from sign: {dmsGraphicIDRead}, calculatedCrc16_X25: {calculatedCrc16_X25}, calculatedCrc16_X25BlockFilledWithZero: {calculatedCrc16_X25BlockFilledWithZero}, calculatedCrcCrc16_CCITTFalse: {calculatedCrcCrc16_CCITTFalse}), content is different");
                            }
                        }
                    }
                }
                isCheckProcedureOK = true;
            }
            catch (Exception ex)
            {
                isCheckProcedureOK = false;
                alreadyStored = false;
            }

            return alreadyStored;
        }

        /// <summary>
        /// Uploads one image into row dmsGraphicIndexToUse in a fixed order: status modifyReq
        /// (expecting modifying), then height, number, name, width, type, transparency flag and
        /// transparency colour, then the pixel blocks, then status readyForUseReq, then the ID read
        /// back is checked against local CRCs. Any step returning false returns false at once and
        /// leaves the row in whatever state it reached; UploadMissingImage releases it afterwards.
        /// An exception releases the row to notUsed and is rethrown wrapped. calculatedCRC is the
        /// matching CRC, or the sign's value when bypassCrc is set.
        /// </summary>
        public bool StoreDmsGraphic(string moduleUri,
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
                                     out bool timeout)
        {
            calculatedCRC = -1;
            timeout = false;

            sbLogger.AppendLine("###StoreDmsGraphic: START " + DateTime.Now.ToString());

            try
            {
                var graphicDefinitionOID = "1.3.6.1.4.1.1206.4.2.3.10";
                EnumDmsGraphicStatus valueFromTheSign;
                // The row must be in modifying before the sign accepts attribute and block writes,
                // which is why this comes first; only this call and the final status call set
                // timeout.
                var retStatus = SetGraphicStatus(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, EnumDmsGraphicStatus.modifyReq, EnumDmsGraphicStatus.modifying, out valueFromTheSign, out timeout);
                sbLogger.AppendLine(string.Format("SetGraphicStatus: valueFromTheSign: {0}", valueFromTheSign));

                if (retStatus == false)
                    return false;

                int dmsGraphicHeightFromSign;
                // Requested and desired are both the image height, so the helper's result is
                // checked against the same number.
                var retHeight = SetGraphicHeight(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, imageToUpload.Height, imageToUpload.Height, out dmsGraphicHeightFromSign);
                sbLogger.AppendLine(string.Format("SetGraphicHeight: valueFromTheSign: {0}", dmsGraphicHeightFromSign));

                if (retHeight == false)
                    return false;

                int valueFromTheSignNumber = -1;
                var retGraphicNumber = SetGraphicNumber(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, dmsGraphicNumberToUse, out valueFromTheSignNumber);
                sbLogger.AppendLine(string.Format("SetGraphicNumber: valueFromTheSign: {0}", valueFromTheSignNumber));

                if (retGraphicNumber == false)
                    return false;

                string valueFromTheSignName;
                // dmsGraphicName arrives already prefixed with "SWM_" from UploadMissingImage.
                var retgraphicName = SetGraphicName(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, dmsGraphicName, out valueFromTheSignName);
                sbLogger.AppendLine(string.Format("SetGraphicName: valueFromTheSign: {0}", valueFromTheSignName));

                if (retgraphicName == false)
                    return false;

                int valueFromTheSignWidth;
                var retWidth = SetGraphicWidth(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, imageToUpload.Width, imageToUpload.Width, out valueFromTheSignWidth);
                sbLogger.AppendLine(string.Format("SetGraphicWidth: valueFromTheSign: {0}", valueFromTheSignWidth));

                if (retWidth == false)
                    return false;

                int valueFromTheSignGraphicType;
                // Fixed to 24-bit colour, matching the 3-bytes-per-pixel encoding below and the
                // type byte that PrepareGraphBlockForCRC puts in the CRC header.
                var retGraphicType = SetGraphicType(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, (int)EnumDmsGraphicType._24_bit_colour_image, (int)EnumDmsGraphicType._24_bit_colour_image, out valueFromTheSignGraphicType);
                sbLogger.AppendLine(string.Format("SetGraphicWidth: valueFromTheSign: {0}", valueFromTheSignGraphicType));

                if (retGraphicType == false)
                    return false;

                int valueFromTheSignGraphicTransparentEnabled;
                var retGraphicTransparentEnabled = SetGraphicTransparentEnabled(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, (int)EnumDmsGraphicTransparent.disabled, (int)EnumDmsGraphicTransparent.disabled, out valueFromTheSignGraphicTransparentEnabled);
                sbLogger.AppendLine(string.Format("SetGraphicTransparentEnabled: valueFromTheSign: {0}", valueFromTheSignGraphicTransparentEnabled));

                if (retGraphicTransparentEnabled == false)
                    return false;

                // Three zero bytes. The same array is reused later when the CRC header is built,
                // so the header and the value written to the sign agree.
                byte[] byGraphicTransparentColor = new byte[3];
                var retGraphicTransparentColor = SetGraphicTransparentColor(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, byGraphicTransparentColor);

                if (retGraphicTransparentColor == false)
                {
                    sbLogger.AppendLine(string.Format("SetGraphicTransparentColor failed"));
                    return false;
                }

                // Block count for 3 bytes per pixel. For example, a 32x16 image with a 1024-byte
                // block is 1536 bytes, rounded up to 2 blocks.
                int necessaryBlocks = GetNecessaryBlocks(imageToUpload.Width, imageToUpload.Height, dmsGraphicBlockSize);
                sbLogger.AppendLine(string.Format("GetNecessaryBlocks: {0}", necessaryBlocks));

                StringBuilder sbDataAppend = new StringBuilder();
                // Pixels are read row by row, left to right, and each becomes six hex characters
                // in blue, green, red order. For example, R=0x12, G=0x34, B=0x56 gives "563412".
                // The image must be a Bitmap, and if the cast or GetPixel throws the method
                // returns false with the row left in modifying.
                for (int y = 0; y < imageToUpload.Height; y++)
                {
                    for (int x = 0; x < imageToUpload.Width; x++)
                    {
                        try
                        {
                            Color pixelColor = ((Bitmap)imageToUpload).GetPixel(x, y);
                            string pixelR = pixelColor.R.ToString("X2");
                            string pixelG = pixelColor.G.ToString("X2");
                            string pixelBGR = pixelColor.B.ToString("X2") + pixelG + pixelR;
                            sbDataAppend.Append(pixelBGR);
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                    }
                }

                string graphicInHex = sbDataAppend.ToString();
                graphicInHex = graphicInHex.TrimEnd(' ');

                // Counts hex characters (two per byte), not bytes. With a 10x10 image and a
                // 1024-byte block this is 1 * 1024 * 2 = 2048 characters against 600 of pixel
                // data.
                int totalOfBytesNeeded = dmsGraphicBlockSize * necessaryBlocks * 2; //block size * 2 = disponibile in bytes for each block * necessary blocks

                // The padded string is only used for the second CRC candidate; the blocks sent to
                // the sign are cut from the unpadded string.
                var graphicInHexFilledWithZero = graphicInHex.PadRight(totalOfBytesNeeded, '0');

                //Include a partition into graphic necessary bytes to be loaded into each block
                List<string> ListBlocksToBeHandled = new List<string>();

                // Cuts the hex string into chunks of blockSize*2 characters, with a shorter final
                // chunk. For example, 600 characters with a 256-byte block give one 512-character
                // chunk and one 88-character chunk. A 0x0 image gives no chunks.
                for (int i = 0; i < graphicInHex.Length; i += dmsGraphicBlockSize * 2)
                {
                    if (i + (dmsGraphicBlockSize * 2) <= graphicInHex.Length)
                    {
                        ListBlocksToBeHandled.Add(graphicInHex.Substring(i, dmsGraphicBlockSize * 2));
                    }
                    else
                    {
                        ListBlocksToBeHandled.Add(graphicInHex.Substring(i, (graphicInHex.Length - i)));
                        break;
                    }
                }

                //  THE ADVANTAGE TO USE THIS PARTITION SIZE IS THAT, INCASE, THE BLOCK SIZE CAN BE CHANGED IN HERE.

                int idealblockToHandleByWave = 1;
                int actualIterationsNeeded = 1;
                int undivisibleBlocksFinalIndex = 0;

                // With a wave size of 1: for N > 1 blocks, iterations = N and remainder = N % 1 =
                // 0. For one block, the else branch sets the wave to 1 and one iteration runs. For
                // zero blocks the wave becomes 0 and the single iteration's inner loop runs no
                // times.
                if ((idealblockToHandleByWave > 0) && (idealblockToHandleByWave < ListBlocksToBeHandled.Count()))
                {
                    actualIterationsNeeded = ListBlocksToBeHandled.Count / idealblockToHandleByWave;
                    undivisibleBlocksFinalIndex = ListBlocksToBeHandled.Count % idealblockToHandleByWave;
                }
                else
                    idealblockToHandleByWave = ListBlocksToBeHandled.Count();

                sbLogger.AppendLine("###StoreDmsGraphicBlocks: START " + DateTime.Now.ToString());

                //ESECUZIONE EFFETTIVA
                for (int j = 0; j < actualIterationsNeeded; j++)
                {
                    // Block numbers sent to the sign are 1-based, while the list is 0-based, hence
                    // the i - 1 below.
                    Int32 firstIndexForStep = (j * idealblockToHandleByWave) + 1;

                    for (int i = firstIndexForStep; i <= (((j + 1) * idealblockToHandleByWave)); i++)
                    {
                        // The hex chunk is turned into bytes here, and SetGraphicBlockBitmap
                        // converts it back to hex for the helper.
                        var byteArrayBlockToSend = utils.HexStringToByteArray(ListBlocksToBeHandled[i - 1]);

                        // In simulated mode no block is written, but the log still says "added";
                        // the status and attribute writes before and after still go to the sign.
                        if (simulatedMode == false)
                        {
                            sbLogger.AppendLine($"StoreDmsGraphic() setting {graphicDefinitionOID}.7.1.3.{dmsGraphicIndexToUse}.{i} whith byte array: {ListBlocksToBeHandled[i - 1]}");
                            var retGraphicBlockBitmap = SetGraphicBlockBitmap(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, i, byteArrayBlockToSend); //sNMPWriteCommunity
                            if (retGraphicBlockBitmap == false)
                            {
                                sbLogger.AppendLine(string.Format("SetGraphicBlockBitmap: block {0} NOT added", i));
                                // Stops at the first rejected block, so later blocks are never
                                // sent and the row stays in modifying.
                                return false;
                            }
                        }

                        sbLogger.AppendLine(string.Format("SetGraphicBlockBitmap: block {0} added", i));
                    }
                }

                // With the wave size of 1 the remainder computed above is 0, so this loop body
                // does not run; unlike the main loop it ignores simulatedMode and the write
                // result.
                if (undivisibleBlocksFinalIndex > 0)
                {
                    Int32 firstIndexForStep = (actualIterationsNeeded * idealblockToHandleByWave) + 1;
                    for (int i = firstIndexForStep; i <= (firstIndexForStep + undivisibleBlocksFinalIndex - 1); i++)
                    {
                        var byteArrayBlockToSend = utils.HexStringToByteArray(ListBlocksToBeHandled[i - 1]);

                        SetGraphicBlockBitmap(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, i, byteArrayBlockToSend); //sNMPWriteCommunity
                    }
                }
                sbLogger.AppendLine("###StoreDmsGraphicBlocks: END " + DateTime.Now.ToString());

                EnumDmsGraphicStatus resultGraphicStatus;
                // Moving to readyForUse after all blocks are written is what makes the sign
                // compute and publish the graphic's ID that is read next.
                var retStatus2 = SetGraphicStatus(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, EnumDmsGraphicStatus.readyForUseReq, EnumDmsGraphicStatus.readyForUse, out resultGraphicStatus, out timeout);
                sbLogger.AppendLine(string.Format("SetGraphicStatus: resultGraphicStatus {0}", resultGraphicStatus));

                if (retStatus2 == false)
                {
                    return false;
                }

                sbLogger.AppendLine("###StoreDmsGraphic: END " + DateTime.Now.ToString());

                //Leggo dmsGraphicID
                int crcFromTheSign = -1;
                try
                {
                    // A failed read gives -1, and a non-numeric reply gives 0 through TryParse;
                    // either value simply fails all three CRC comparisons unless bypassCrc is set.
                    crcFromTheSign = GetDmsGraphicCRC(moduleUri, snmpVersion, sNMPReadCommunity, dmsGraphicIndexToUse);
                    sbLogger.AppendLine(string.Format("GetDmsGraphicCRC: crcFromTheSign {0}", crcFromTheSign));
                }
                catch (Exception ex)
                {
                    throw;
                }

                sbLogger.AppendLine("###Prepare Graphic Blocks step 1: Start " + DateTime.Now.ToString());
                //Crea CRC sulla base dell'immagine effettivamente caricata
                var graphicInBytes_Hex = utils.StringToByteArrayFastest(graphicInHex);
                var graphicInBytesFilledWithZero_Hex = utils.StringToByteArrayFastest(graphicInHexFilledWithZero);
                sbLogger.AppendLine("###Prepare Graphic Blocks step 1: End " + DateTime.Now.ToString());

                sbLogger.AppendLine("###Prepare Graphic Blocks step 2: Start " + DateTime.Now.ToString());
                // Builds the same 10-byte header plus pixels twice, once over the exact pixel
                // bytes and once over the data padded to whole blocks.
                var graphBlock = PrepareGraphBlockForCRC(graphicInBytes_Hex.Length, dmsGraphicIndexToUse, imageToUpload.Height, imageToUpload.Width, byGraphicTransparentColor, graphicInBytes_Hex);
                sbLogger.AppendLine("###Prepare Graphic Blocks step 2: End " + DateTime.Now.ToString());

                sbLogger.AppendLine("###Prepare Graphic Blocks step 3: Start " + DateTime.Now.ToString());
                var graphBlockFilledWithZero = PrepareGraphBlockForCRC(graphicInBytesFilledWithZero_Hex.Length, dmsGraphicIndexToUse, imageToUpload.Height, imageToUpload.Width, byGraphicTransparentColor, graphicInBytesFilledWithZero_Hex);
                sbLogger.AppendLine("###Prepare Graphic Blocks step 3: End " + DateTime.Now.ToString());

                sbLogger.AppendLine("###Calculate Crc: START " + DateTime.Now.ToString());
                //electionOfCRCToCalculate
                string algoUsedToGenerateGraphicCrc;
                // Tries the candidates in a fixed order, and its boolean result alone decides
                // whether the upload counts as successful.
                var resultOfCrcCalculation = VerifyGraphicCRC(graphBlock, graphBlockFilledWithZero, crcFromTheSign, bypassCrc, out calculatedCRC, out algoUsedToGenerateGraphicCrc, ref sbLogger);
                sbLogger.AppendLine("###Calculate Crc: END " + DateTime.Now.ToString());
                sbLogger.AppendLine(string.Format("VerifyGraphicCRC: calculatedCrc: {0}; algoUsed: {1}", calculatedCRC, algoUsedToGenerateGraphicCrc));

                if (resultOfCrcCalculation == false)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                EnumDmsGraphicStatus updatedGraphicStatus;

                // On any exception the row is requested back to notUsed before the wrapped
                // rethrow, so a half-written slot is not left marked in use; this status call's
                // own failure is not checked.
                SetGraphicStatus(moduleUri, snmpVersion, sNMPReadCommunity, sNMPWriteCommunity, dmsGraphicIndexToUse, EnumDmsGraphicStatus.notUsedReq, EnumDmsGraphicStatus.notUsed, out updatedGraphicStatus, out timeout);

                throw new Exception(String.Format("StoreDmsGraphic(): {0} - {1}", ex.Message, ex.InnerException));
            }
        }

        /// <summary>
        /// Computes offline, without SNMP, the same three CRC values that VerifyGraphicCRC tries,
        /// from the image file at pictogramsFilesLocation/dmsGraphicNameToUse, for use with
        /// IsGraphicAlreadyStored. All three outputs stay -1 if the file cannot be loaded as a
        /// Bitmap. dmsGraphicIndex goes into the first header byte, so the CRCs only hold for that
        /// row.
        /// </summary>
        public void GetGraphicsCRCs(string pictogramsFilesLocation,
                                     string dmsGraphicNameToUse,
                                     int dmsGraphicIndex,
                                     int dmsGraphicBlockSize,
                                     out int calculatedCrc16_X25,
                                     out int calculatedCrc16_X25BlockFilledWithZero,
                                     out int calculatedCrcCrc16_CCITTFalse)
        {
            calculatedCrc16_X25 = -1;
            calculatedCrc16_X25BlockFilledWithZero = -1;
            calculatedCrcCrc16_CCITTFalse = -1;

            Image imageToUpload = null;
            var completePictogramFileLocation = System.IO.Path.Combine(pictogramsFilesLocation, dmsGraphicNameToUse);
            try
            {
                imageToUpload = new Bitmap(completePictogramFileLocation);
            }
            catch (Exception ex)
            {
                return;
            }

            StringBuilder sbDataAppend = new StringBuilder();
            for (int y = 0; y < imageToUpload.Height; y++)
            {
                for (int x = 0; x < imageToUpload.Width; x++)
                {
                    try
                    {
                        Color pixelColor = ((Bitmap)imageToUpload).GetPixel(x, y);
                        string pixelR = pixelColor.R.ToString("X2");
                        string pixelG = pixelColor.G.ToString("X2");
                        string pixelBGR = pixelColor.B.ToString("X2") + pixelG + pixelR;
                        sbDataAppend.Append(pixelBGR);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            // Same block arithmetic as StoreDmsGraphic, so the zero-padded variant has the same
            // length as the one computed after an upload.
            int necessaryBlocks = GetNecessaryBlocks(imageToUpload.Width, imageToUpload.Height, dmsGraphicBlockSize);
            int totalOfBytesNeeded = dmsGraphicBlockSize * necessaryBlocks * 2;

            string graphicInHex = sbDataAppend.ToString();
            graphicInHex = graphicInHex.TrimEnd(' ');

            var graphicInHexFilledWithZero = graphicInHex.PadRight(totalOfBytesNeeded, '0');

            var graphicInBytes_Hex = utils.StringToByteArrayFastest(graphicInHex);
            var graphicInBytesFilledWithZero_Hex = utils.StringToByteArrayFastest(graphicInHexFilledWithZero);

            // Zero transparency colour, the same bytes StoreDmsGraphic writes, so the headers
            // agree.
            byte[] byGraphicTransparentColor = new byte[3];
            var graphBlock = PrepareGraphBlockForCRC(graphicInBytes_Hex.Length, dmsGraphicIndex, imageToUpload.Height, imageToUpload.Width, byGraphicTransparentColor, graphicInBytes_Hex);
            var graphBlockFilledWithZero = PrepareGraphBlockForCRC(graphicInBytesFilledWithZero_Hex.Length, dmsGraphicIndex, imageToUpload.Height, imageToUpload.Width, byGraphicTransparentColor, graphicInBytesFilledWithZero_Hex);
            // The image is disposed only after the header and pixel bytes have been built; on the
            // early return above there is nothing to dispose.
            imageToUpload.Dispose();

            // The same three variants in the same order as VerifyGraphicCRC: X25 over the exact
            // data, X25 over the zero-padded data, CCITT-False over the exact data.
            calculatedCrc16_X25 = crc.CalculateGraphicCrc16_X25(graphBlock);
            calculatedCrc16_X25BlockFilledWithZero = crc.CalculateGraphicCrc16_X25(graphBlockFilledWithZero);
            calculatedCrcCrc16_CCITTFalse = crc.CalculateGraphicCrc16_CCITTFalse(graphBlock);
            return;
        }

        /// <summary>
        /// Finds a slot, uploads the named file into it and returns a GraphicData for it, or null
        /// on any failure. On success the slot index goes into listIndexForbiddenForUpload, and
        /// every "#name#" placeholder in strMultiStringToBeResolved becomes the index. For example,
        /// index 7 turns "abc#arrow.bmp#def" into "abc7def". On failure the string is set to "",
        /// and when StoreDmsGraphic returned false the slot is released to notUsed.
        /// dmsGraphicIndexToUse reports the chosen slot, or -1.
        /// </summary>
        public GraphicData UploadMissingImage(int signId,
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
                                               ref int dmsGraphicIndexToUse)
        {
            timeout = false;

            // A fresh builder replaces whatever the caller passed in, so the caller's variable
            // ends up referring to a log of this upload only.
            sbLogger = new StringBuilder();

            GraphicData graphicData = null;
            // Set before selection so that a selection exception still leaves -1 in the caller's
            // variable.
            dmsGraphicIndexToUse = -1;

            sbLogger.AppendLine(string.Format("UploadMissingImage(): signId: {0}; moduleId: {1}", signId, moduleId));

            try
            {
                // Throws when selection fails; the catch below turns that into a null result and
                // an empty multi string.
                dmsGraphicIndexToUse = SelectDmsGraphicEntryToUse(moduleUri, snmpVersion, snmpReadCommunity, dict_dmsGraphicsPresentOnModule, ref listIndexForbiddenForUpload, ref sbLogger);
                sbLogger.AppendLine(string.Format("SelectDmsGraphicEntryToUse(): {0}", dmsGraphicIndexToUse));
            }
            catch (Exception ex)
            {
                strMultiStringToBeResolved = "";
                return graphicData;
            }

            // -1 means neither a free slot nor a reclaimable "SWM_" slot was found.
            if (dmsGraphicIndexToUse == -1)
            {
                strMultiStringToBeResolved = "";
                return graphicData;
            }

            try
            {
                Image imageToUpload = null;
                var completePictogramFileLocation = System.IO.Path.Combine(pictogramsFilesLocation, dmsGraphicNameToUse);
                sbLogger.AppendLine(string.Format("completePictogramFileLocation(): {0}", completePictogramFileLocation));
                try
                {
                    imageToUpload = new Bitmap(completePictogramFileLocation);
                }
                catch (Exception ex)
                {
                    sbLogger.AppendLine(string.Format("retrieve image from location exception: {0} - {1}", completePictogramFileLocation, ex.Message, ex.InnerException));
                }

                if (imageToUpload != null)
                    sbLogger.AppendLine(string.Format("Image retrieved, can proceed with upload"));
                else
                {
                    sbLogger.AppendLine(string.Format("Image NOT retrieved, CANNOT proceed with upload"));
                    strMultiStringToBeResolved = "";
                    return graphicData;
                }

                // The graphic number written to the sign is the slot index itself.
                int dmsGraphicIndexGenerated = dmsGraphicIndexToUse;
                int dmsGraphicNumberGenerated = dmsGraphicIndexGenerated;
                // The "SWM_" prefix marks the row as one written here. GetDmsGraphicEntries strips
                // it again, and SelectDmsGraphicEntryToUse only reclaims readyForUse rows that
                // carry it.
                var dmsGraphicNameFromPictogramsFile = string.Format("SWM_{0}", dmsGraphicNameToUse);
                bool resultOfUpload = false;

                int calculatedCRC = -1;
                try
                {
                    resultOfUpload = StoreDmsGraphic(moduleUri, snmpVersion, snmpReadCommunity, snmpWriteCommunity,
                                                        dmsGraphicNameFromPictogramsFile, imageToUpload, dmsGraphicIndexGenerated,
                                                         dmsGraphicNumberGenerated, dmsGraphicBlockSize, bypassCrc,
                                                         out calculatedCRC, ref sbLogger, simulatedMode, out timeout);
                }
                catch (Exception ex)
                {
                    sbLogger.AppendLine(string.Format("StoreDmsGraphic exception: {0} - {1}", ex.Message, ex.InnerException));
                    strMultiStringToBeResolved = "";
                    return graphicData;
                }
                finally
                {
                    // The image is disposed on every path out of the upload attempt, including the
                    // early return from the catch.
                    imageToUpload.Dispose();
                }

                if (resultOfUpload == true)
                {
                    // Keeps this slot from being chosen again by later calls that share the same
                    // list, even though the sign now reports it as readyForUse with an "SWM_"
                    // name.
                    listIndexForbiddenForUpload.Add(dmsGraphicIndexToUse);

                    graphicData = new GraphicData();
                    graphicData.dmsGraphicIndex = dmsGraphicIndexToUse;
                    graphicData.dmsGraphicNumber = dmsGraphicNumberGenerated;
                    // The returned name is the plain file name, without the prefix written to the
                    // sign.
                    graphicData.dmsGraphicName = dmsGraphicNameToUse;
                    graphicData.dmsGraphicID = calculatedCRC;
                    graphicData.notUsed = false;

                    sbLogger.AppendLine(string.Format("StoreDmsGraphic completed: strMultiStringToBeResolved before replace {0}", strMultiStringToBeResolved));

                    // Replaces every occurrence of the placeholder built from the file name with
                    // the slot number.
                    strMultiStringToBeResolved = strMultiStringToBeResolved.Replace(string.Format("#{0}#", dmsGraphicNameToUse), dmsGraphicIndexToUse.ToString());

                    sbLogger.AppendLine(string.Format("StoreDmsGraphic completed: strMultiStringToBeResolved after replace {0}", strMultiStringToBeResolved));

                    return graphicData;
                }
                else
                {
                    sbLogger.AppendLine(string.Format("StoreDmsGraphic failed: delete the graphic entry"));

                    //Delete this wrongly loaded graphic entry
                    EnumDmsGraphicStatus updatedGraphicStatus;
                    // StoreDmsGraphic only releases the row itself when it throws, so a false
                    // result is cleaned up here; this call's own result is not checked.
                    SetGraphicStatus(moduleUri, snmpVersion, snmpReadCommunity, snmpWriteCommunity, dmsGraphicIndexToUse, EnumDmsGraphicStatus.notUsedReq, EnumDmsGraphicStatus.notUsed, out updatedGraphicStatus, out timeout);
                    strMultiStringToBeResolved = "";

                    return graphicData;
                }
            }
            catch (Exception ex)
            {
                strMultiStringToBeResolved = "";
                return graphicData;
            }
        }

        /// <summary>
        /// Number of blocks for a 24-bit image: width * height * 3 bytes divided by the block size
        /// and rounded up, done in decimal so Math.Ceiling sees the fraction. For example, 100x50
        /// with 1024-byte blocks is 15000 / 1024 = 14.65, which gives 15. A block size of 0 makes
        /// the decimal division throw, and the method returns -1.
        /// </summary>
        private int GetNecessaryBlocks(int width, int height, int dmsGraphicBlockSize)
        {
            try
            {
                //CALCULATE the blocks needed to store this image
                return (int)(Math.Ceiling(((decimal)(width * height * 3)) / (decimal)dmsGraphicBlockSize));
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Writes dmsGraphicStatus at row dmsGraphicIndex through SetOID_Int with a requested value
        /// (e.g. modifyReq) and the value expected back (e.g. modifying). The helper's int result
        /// is cast to the enum, and callers log it as the value read from the sign. This is the
        /// only attribute setter that passes the timeout flag up to its caller.
        /// </summary>
        public bool SetGraphicStatus(string moduleUri,
                                          SnmpVersion snmpVersion,
                                          string readCommunity,
                                          string writeCommunity,
                                          int dmsGraphicIndex,
                                          EnumDmsGraphicStatus requestedGraphicStatus,
                                          EnumDmsGraphicStatus desiredGraphicStatus,
                                          out EnumDmsGraphicStatus resultGraphicStatus,
                                          out bool timeout)
        {
            int resultTemp = -1;
            var ret = utils.SetOID_Int(moduleUri, snmpVersion, readCommunity, writeCommunity,
                                            OIDLibrary.dmsGraphicStatus, null, dmsGraphicIndex,
                                            (int)requestedGraphicStatus, (int)desiredGraphicStatus, out resultTemp, out timeout);
            resultGraphicStatus = (EnumDmsGraphicStatus)resultTemp;
            return ret;
        }

        /// <summary>
        /// Writes dmsGraphicHeight for the row; the helper's timeout flag is read into a local and
        /// dropped, so callers only see the boolean result.
        /// </summary>
        public bool SetGraphicHeight(string signUri,
                                           SnmpVersion snmpVersion,
                                          string readCommunity,
                                          string writeCommunity,
                                          int dmsGraphicIndex,
                                          int requestedGraphicHeight,
                                          int desiredGraphicHeight,
                                          out int resultGraphicHeight)
        {
            bool timeout;
            var ret = utils.SetOID_Int(signUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicHeight, null, dmsGraphicIndex,
                                        requestedGraphicHeight, desiredGraphicHeight, out resultGraphicHeight, out timeout);
            return ret;
        }

        /// <summary>
        /// Writes dmsGraphicWidth for the row, with the same requested/desired pattern as height
        /// and the timeout dropped.
        /// </summary>
        public bool SetGraphicWidth(string signUri,
                                     SnmpVersion snmpVersion,
                                    string readCommunity,
                                    string writeCommunity,
                                    int dmsGraphicIndex,
                                    int requestedGraphicWidth,
                                    int desiredGraphicWidth,
                                    out int resultGraphicWidth)
        {
            bool timeout;
            var ret = utils.SetOID_Int(signUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicWidth, null, dmsGraphicIndex,
                                       requestedGraphicWidth, desiredGraphicWidth, out resultGraphicWidth, out timeout);
            return ret;
        }

        /// <summary>
        /// Writes dmsGraphicType for the row; StoreDmsGraphic passes the 24-bit colour value for
        /// both arguments.
        /// </summary>
        public bool SetGraphicType(string signUri,
                                     SnmpVersion snmpVersion,
                                    string readCommunity,
                                    string writeCommunity,
                                    int dmsGraphicIndex,
                                    int requestedGraphicType,
                                    int desiredGraphicType,
                                    out int resultGraphicType)
        {
            bool timeout;
            var ret = utils.SetOID_Int(signUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicType, null, dmsGraphicIndex,
                                        requestedGraphicType, desiredGraphicType, out resultGraphicType, out timeout);
            return ret;
        }

        /// <summary>
        /// Writes dmsGraphicTransparentEnabled for the row; StoreDmsGraphic always passes the
        /// disabled value.
        /// </summary>
        public bool SetGraphicTransparentEnabled(string signUri,
                                                  SnmpVersion snmpVersion,
                                                string readCommunity,
                                                string writeCommunity,
                                                int dmsGraphicIndex,
                                                int requestedGraphicTransparentEnabled,
                                                int desiredGraphicTransparentEnabled,
                                                out int resultGraphicTransparentEnabled)
        {
            bool timeout;
            var ret = utils.SetOID_Int(signUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicTransparentEnabled, null, dmsGraphicIndex,
                                        requestedGraphicTransparentEnabled, desiredGraphicTransparentEnabled, out resultGraphicTransparentEnabled, out timeout);
            return ret;
        }

        /// <summary>
        /// Writes dmsGraphicName as a string, with the expected value equal to the requested one,
        /// so the outcome depends on the helper's comparison of the name it gets back.
        /// </summary>
        public bool SetGraphicName(string moduleUri,
                                      SnmpVersion snmpVersion,
                                    string readCommunity,
                                    string writeCommunity,
                                    int dmsGraphicIndex,
                                    string requestedGraphicName,
                                    out string resultGraphicName)
        {
            bool timeout;
            string desiredGraphicName = requestedGraphicName;

            return utils.SetOID_String(moduleUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicName, null, dmsGraphicIndex,
                                        requestedGraphicName, desiredGraphicName, out resultGraphicName, out timeout);
        }

        /// <summary>
        /// Writes dmsGraphicNumber with the same value as both the requested and the expected
        /// result.
        /// </summary>
        public bool SetGraphicNumber(string signUri,
                                       SnmpVersion snmpVersion,
                                      string readCommunity,
                                      string writeCommunity,
                                      int dmsGraphicIndex,
                                      int dmsGraphicNumber,
                                      out int resultGraphicNumber)
        {
            bool timeout;
            var ret = utils.SetOID_Int(signUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicNumber, null, dmsGraphicIndex,
                                        dmsGraphicNumber, dmsGraphicNumber, out resultGraphicNumber, out timeout);
            return ret;
        }

        /// <summary>
        /// Sends the transparency colour as a byte string, converting the byte array to the hex
        /// form that SetOID_ByteString takes for both the requested and the expected value.
        /// </summary>
        public bool SetGraphicTransparentColor(string moduleUri,
                                                SnmpVersion snmpVersion,
                                               string readCommunity,
                                               string writeCommunity,
                                               int dmsGraphicIndex,
                                               byte[] byGraphicTransparentColor)
        {
            bool timeout;

            var requestedGraphicTransparentColor = utils.ByteArrayToHexString(byGraphicTransparentColor);

            string resultGraphicTransparentColor;
            return utils.SetOID_ByteString(moduleUri, snmpVersion, readCommunity, writeCommunity,
                                        OIDLibrary.dmsGraphicTransparentColor, null, dmsGraphicIndex,
                                        requestedGraphicTransparentColor, requestedGraphicTransparentColor, out resultGraphicTransparentColor, out timeout);
        }

        /// <summary>
        /// Writes one block of pixel data. The column OID gets both the row and the block number
        /// appended here, e.g. row 5, block 2 is "&lt;dmsGraphicBlockBitmap&gt;.5.2", which is why
        /// both index arguments to the helper are null. The expected value is the same hex string
        /// that is sent.
        /// </summary>
        public bool SetGraphicBlockBitmap(string moduleUri,
                                            SnmpVersion snmpVersion,
                                           string readCommunity,
                                           string writeCommunity,
                                           int dmsGraphicIndex,
                                           int blockIndex,
                                           byte[] byteArrayBlockToSend)
        {
            bool timeout;

            var strByteArrayBlockToSend = utils.ByteArrayToHexString(byteArrayBlockToSend);

            var OID_blockIndex = string.Format("{0}.{1}.{2}", OIDLibrary.dmsGraphicBlockBitmap, dmsGraphicIndex, blockIndex);

            string resultGraphicBlockBitmap;
            return utils.SetOID_ByteString(moduleUri, snmpVersion, readCommunity, writeCommunity,
                                        OID_blockIndex, null, null,
                                        strByteArrayBlockToSend, strByteArrayBlockToSend, out resultGraphicBlockBitmap, out timeout);
        }

        /// <summary>
        /// Reads dmsGraphicID for the row. It returns -1 when the SNMP get fails, and 0 when the
        /// reply is not a number, because a failed TryParse sets its output to 0.
        /// </summary>
        public int GetDmsGraphicCRC(string moduleUri,
                                    SnmpVersion snmpVersion,
                                       string readCommunity,
                                       int dmsGraphicIndex)
        {
            //Leggo dmsGraphicID
            int dmsGraphicID = -1;
            string dmsGraphicIDstr = "";
            if (utils.GetOID(moduleUri, snmpVersion, readCommunity, OIDLibrary.dmsGraphicID, null, dmsGraphicIndex, out dmsGraphicIDstr))
                Int32.TryParse(dmsGraphicIDstr, out dmsGraphicID);

            return dmsGraphicID;
        }

        /// <summary>
        /// Builds the byte sequence the CRCs are computed over: a 10-byte header followed by the
        /// pixel bytes. The header is the row index in one byte, height and width as big-endian
        /// 16-bit values, the graphic type byte, the transparency-enabled byte and three colour
        /// bytes. For example, a height of 300 becomes 01 2C. byteArrayLength must equal the pixel
        /// array's length; if any copy throws, an all-zero array of the same size is returned.
        /// </summary>
        public byte[] PrepareGraphBlockForCRC(int byteArrayLength,
                                               int dmsGraphicIndex,
                                               int imageToUploadHeight,
                                               int imageToUploadWidth,
                                               byte[] byGraphicTransparentColor,
                                               byte[] graphicInBytes_Hex)
        {
            // The 10 extra bytes are 1 index + 2 height + 2 width + 1 type + 1 transparency flag +
            // 3 colour.
            var graphBlock = new byte[byteArrayLength + 10];
            try
            {
                int currentIndex = 0;
                graphBlock[currentIndex] = (byte)dmsGraphicIndex;
                currentIndex += 1;

                var imageToUploadHeightBytes = BitConverter.GetBytes((short)imageToUploadHeight);
                // BitConverter produces host byte order, so on little-endian machines the bytes
                // are reversed to put the high byte first.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(imageToUploadHeightBytes);

                Array.Copy(imageToUploadHeightBytes, 0, graphBlock, currentIndex, 2);
                currentIndex += 2;

                var imageToUploadWidthBytes = BitConverter.GetBytes((short)imageToUploadWidth);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(imageToUploadWidthBytes);

                Array.Copy(imageToUploadWidthBytes, 0, graphBlock, currentIndex, 2);
                currentIndex += 2;

                graphBlock[currentIndex] = (byte)EnumDmsGraphicType._24_bit_colour_image;
                currentIndex += 1;

                graphBlock[currentIndex] = (byte)EnumDmsGraphicTransparent.disabled;
                currentIndex += 1;

                Array.Copy(byGraphicTransparentColor, 0, graphBlock, currentIndex, 3);
                currentIndex += 3;

                Array.Copy(graphicInBytes_Hex, 0, graphBlock, currentIndex, graphicInBytes_Hex.Length);
            }
            catch (Exception ex)
            {
                graphBlock = new byte[byteArrayLength + 10];
            }
            return graphBlock;
        }


        /// <summary>
        /// Compares the ID read from the sign with up to three local CRCs in order: X25 over
        /// graphBlock, X25 over graphBlockFilledWithZero, then CCITT-False over graphBlock; the
        /// first match returns true. calculatedCrc holds the matching value, or the CCITT-False
        /// value when none match, and algoUsed names the last variant tried. With bypassCrc no CRC
        /// is computed, the sign's value is copied out and the result is true.
        /// </summary>
        public bool VerifyGraphicCRC(byte[] graphBlock,
                                      byte[] graphBlockFilledWithZero,
                                      int dmsGraphicCrc,
                                      bool bypassCrc,
                                      out int calculatedCrc,
                                      out string algoUsed,
                                      ref StringBuilder sbLogger)
        {
            calculatedCrc = -1;
            bool resultOfCrcCalculation = false;

            algoUsed = "Crc16_X25"; //Initliaze

            if (bypassCrc)
            {
                // With the bypass, even a -1 ID from a failed read is accepted and passed back as
                // calculatedCrc.
                calculatedCrc = dmsGraphicCrc;
                resultOfCrcCalculation = true;
                sbLogger.AppendLine(string.Format("VerifyGraphicCRC(): CRC from sign {0}; CRC calculated {1} bypassCRC", dmsGraphicCrc, calculatedCrc));
                return resultOfCrcCalculation;
            }

            try
            {
                int first_calculatedCrc = -1;
                int second_calculatedCrc = -1;
                int third_calculatedCrc = -1;

                // X25 over the exact pixel data is tried first; later variants run only if the
                // earlier ones did not match.
                calculatedCrc = crc.CalculateGraphicCrc16_X25(graphBlock);
                if (calculatedCrc != dmsGraphicCrc)
                {
                    first_calculatedCrc = calculatedCrc;
                    algoUsed = "Crc16_X25_LastBlockFilledWithZero";

                    // Second try: the same header with pixel data zero-padded to a whole number of
                    // blocks.
                    calculatedCrc = crc.CalculateGraphicCrc16_X25(graphBlockFilledWithZero);
                    if (calculatedCrc != dmsGraphicCrc)
                    {
                        second_calculatedCrc = calculatedCrc;
                        algoUsed = "Crc16_CCITTFalse";

                        // Third try: CCITT-False over the unpadded block.
                        calculatedCrc = crc.CalculateGraphicCrc16_CCITTFalse(graphBlock);
                        if (calculatedCrc != dmsGraphicCrc)
                        {
                            third_calculatedCrc = calculatedCrc;
                            // All three values are logged so a mismatch can be traced; the result
                            // stays false.
                            sbLogger.AppendLine(string.Format("###WARN VerifyGraphicCRC(): CRC calculation failed. Expected crc was {0}, calculated crc are: Crc16_X25 {1} - Crc16_X25_LastBlockFilledWithZero {2} - Crc16_CCITTFalse {3}", dmsGraphicCrc, first_calculatedCrc, second_calculatedCrc, third_calculatedCrc));
                        }
                        else
                        {
                            resultOfCrcCalculation = true;
                            sbLogger.AppendLine(string.Format("VerifyGraphicCRC(): CRC from sign {0}; CRC calculated {1} Crc16_CCITTFalse", dmsGraphicCrc, calculatedCrc));
                        }
                    }
                    else
                    {
                        resultOfCrcCalculation = true;
                        sbLogger.AppendLine(string.Format("VerifyGraphicCRC(): CRC from sign {0}; CRC calculated {1} Crc16_X25_LastBlockFilledWithZero", dmsGraphicCrc, calculatedCrc));
                    }
                }
                else
                {
                    resultOfCrcCalculation = true;
                    sbLogger.AppendLine(string.Format("VerifyGraphicCRC(): CRC from sign {0}; CRC calculated {1} Crc16_X25", dmsGraphicCrc, calculatedCrc));
                }
            }
            catch (Exception ex)
            {
                sbLogger.AppendLine(string.Format("###ERROR: VerifyGraphicCRC(): Error in CRC calculation. {0} - {1}", ex.Message, ex.InnerException));
                // An exception in any CRC routine gives false with calculatedCrc -1, whatever
                // variant had matched before it.
                calculatedCrc = -1;
                resultOfCrcCalculation = false;
            }

            return resultOfCrcCalculation;
        }

        /// <summary>
        /// Picks a slot for a new upload in two passes, re-reading each candidate's status from the
        /// sign before taking it. First pass: dictionary entries marked notUsed, in dictionary
        /// order, skipping indices in listIndexForbiddenForUpload; the first one still notUsed on
        /// the sign wins. Second pass: the occupied entries in random order, accepting one the sign
        /// reports as notUsed or as readyForUse with an "SWM_" name. It returns the index read back
        /// from the sign, or -1 when nothing qualifies. Exceptions are logged and rethrown wrapped.
        /// </summary>
        public int SelectDmsGraphicEntryToUse(string moduleUri,
                                              SnmpVersion snmpVersion,
                                              string sNMPReadCommunity,
                                              Dictionary<int, GraphicData> dict_swmGraphicsPresentOnModule,
                                              ref List<int> listIndexForbiddenForUpload,
                                              ref StringBuilder sbLogger)
        {
            sbLogger.AppendLine("SelectDmsGraphicEntryToUse()");

            int dmsGraphicIndexToUse = -1;

            try
            {
                // Placeholders added by GetDmsGraphicEntries have notUsed = true, so these are the
                // slots that were free when the dictionary was built.
                var candidateDmsGraphicEntryList = dict_swmGraphicsPresentOnModule.Values.Where(vv => vv.notUsed == true).ToList(); //available
                sbLogger.AppendLine(string.Format("candidateDmsGraphicEntryList: {0} items", candidateDmsGraphicEntryList.Count()));

                if (candidateDmsGraphicEntryList != null)
                {
                    foreach (var graphEntry in candidateDmsGraphicEntryList)
                    {
                        //Verifico che non sia stato gia usato perche magari non rinnovato in un advertising precedente
                        if (listIndexForbiddenForUpload.Contains(graphEntry.dmsGraphicIndex) == false)
                        {
                            //verifying graphic status
                            var dmsGraphicNameRead = "";
                            var dmsGraphicStatus = -1;
                            var dmsGraphicIndex = -1;
                            var dmsGraphicNumber = -1;
                            var dmsGraphicID = -1;
                            // The status is checked again because the dictionary may be out of
                            // date; a failed read leaves status -1, so that entry is skipped.
                            GetGraphicData(moduleUri, snmpVersion, sNMPReadCommunity, graphEntry.dmsGraphicIndex, out dmsGraphicNameRead,
                                            out dmsGraphicStatus, out dmsGraphicIndex, out dmsGraphicNumber, out dmsGraphicID, out bool timeout, ref sbLogger);

                            if (dmsGraphicStatus == (int)EnumDmsGraphicStatus.notUsed)
                            {
                                sbLogger.AppendLine(string.Format("dmsGraphicIndex {0} is notUsed and can be used", dmsGraphicIndex));

                                dmsGraphicIndexToUse = dmsGraphicIndex;
                                return dmsGraphicIndexToUse;
                            }
                            else
                                sbLogger.AppendLine(string.Format("dmsGraphicIndex {0} is supposed to be notUsed but it is not", dmsGraphicIndex));

                        }
                    }
                }

                // Second pass over occupied entries; this includes inUse rows and rows without the
                // prefix, which the status and name test below rejects.
                candidateDmsGraphicEntryList = dict_swmGraphicsPresentOnModule.Values.Where(vv => vv.notUsed == false).ToList();
                if (candidateDmsGraphicEntryList != null)
                {
                    sbLogger.AppendLine(string.Format("No empty slots available. Look into SWM_ slots that are not in use"));
                    sbLogger.AppendLine(string.Format("candidateDmsGraphicEntryList: {0} items", candidateDmsGraphicEntryList.Count()));
                    var random = new Random();
                    // Every iteration either returns or removes the picked entry, so the loop ends
                    // after at most one pass over the list.
                    while (candidateDmsGraphicEntryList.Count > 0)
                    {
                        // Random order, so repeated uploads do not keep overwriting the same
                        // reclaimable slot.
                        int index = random.Next(candidateDmsGraphicEntryList.Count);
                        var graphEntry = candidateDmsGraphicEntryList[index];

                        //Verifico che non sia stato gia usato perche magari non rinnovato in un advertising precedente
                        if (listIndexForbiddenForUpload.Contains(graphEntry.dmsGraphicIndex) == true)
                            candidateDmsGraphicEntryList.Remove(graphEntry);
                        else
                        { 
                            //verifying graphic status
                            var dmsGraphicNameRead = "";
                            var dmsGraphicStatus = -1;
                            var dmsGraphicIndex = -1;
                            var dmsGraphicNumber = -1;
                            var dmsGraphicID = -1;
                            GetGraphicData(moduleUri, snmpVersion, sNMPReadCommunity, graphEntry.dmsGraphicIndex, out dmsGraphicNameRead, out dmsGraphicStatus, out dmsGraphicIndex, out dmsGraphicNumber, out dmsGraphicID, out bool timeout, ref sbLogger);

                            // On a failed read the status is -1, so the readyForUse test fails and
                            // StartsWith is never called on the null name.
                            if ((dmsGraphicStatus == (int)EnumDmsGraphicStatus.notUsed) || (dmsGraphicStatus == (int)EnumDmsGraphicStatus.readyForUse && dmsGraphicNameRead.StartsWith("SWM_")))
                            {
                                // Logs the position in the candidate list, not the sign index that
                                // is returned.
                                sbLogger.AppendLine(string.Format("randomly selected index {0}", index));

                                dmsGraphicIndexToUse = dmsGraphicIndex;
                                return dmsGraphicIndexToUse;
                            }
                            else
                            {
                                sbLogger.AppendLine(string.Format("randomly selected index {0}, but not suitable. graphic status: {1}, graphic name:  {2}", index, dmsGraphicStatus, dmsGraphicNameRead));

                                //graphic is not empty
                                candidateDmsGraphicEntryList.Remove(graphEntry);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sbLogger.AppendLine(string.Format("SelectDmsGraphicEntryToUse(): {0} - {1}", ex.Message, ex.InnerException));
                // UploadMissingImage catches this and gives up on the upload with a null result.
                throw new Exception(string.Format("SelectDmsGraphicEntryToUse(): {0} - {1}", ex.Message, ex.InnerException));
            }
            // Reached only when neither pass found a slot, leaving -1.
            return dmsGraphicIndexToUse;
        }
    }
}
