/*
 * Declares conversions between byte arrays and hex text, and SNMP calls that write one object or
 * read one or several objects on a module addressed by a URI, given an SNMP version and community
 * strings. Each SNMP call returns a bool and hands back what the sign holds through out
 * parameters. All of them except GetOID also report a timeout through an out flag.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Utils methods to process snmp data.
    /// </summary>
    public interface IUtils
    {
        string ByteArrayToHexString(byte[] data);

        byte[] HexStringToByteArray(string strHexTyped);

        byte[] StringToByteArrayFastest(string hex);

        /// <summary>
        /// Each Set variant takes a value to write and an expected value, and takes the read
        /// community as well as the write one.
        /// </summary>
        bool SetOID_Int(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, int requestedValue, int expectedValue, out int valueFromSign, out bool timeout);

        bool SetOID_String(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, string requestedValue, string expectedValue, out string valueFromSign, out bool timeout);

        bool SetOID_ByteString(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, string requestedValue, string expectedValue, out string valueFromSign, out bool timeout);

        bool GetOID(string moduleUri, SnmpVersion snmpVersion, string readCommunity,
                string oid, int? messageMemoryType, int? oidIndex, out string valueFromSign);

        bool GetOIDs(string moduleUri, SnmpVersion snmpVersion, string readCommunity,
            List<string> oids, int? messageMemoryType, int? oidIndex, out Dictionary<string, string> valuesFromSign, out bool timeout);
    }
}
