/*
 * Wraps SharpSnmpLib SNMPv1 get and set requests to a device addressed as "address:port" and
 * converts between byte arrays and hex text. Each SNMP method splits moduleUri at ':', builds the
 * full OID by appending the optional memory type and then the index, and sends with VersionCode.V1
 * whatever snmpVersion holds. The integer and string setters write with the write community and
 * then read the value back with the read community, polling until it matches the expected value.
 * GetOIDs asks for all OIDs in one request and, when the agent returns an error status, falls back
 * to GetOIDsMultipleCalls, which reads each OID through GetOID. Timeouts and SNMP errors are
 * reported through bool results and out-parameters instead of being thrown.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Variable = Lextm.SharpSnmpLib.Variable;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Utils methods to process snmp data.
    /// </summary>
    public class Utils : IUtils
    {
        /// <summary>
        /// Each byte becomes two uppercase hex digits followed by a space, so {0x0A, 0xFF} gives
        /// "0A FF " with a trailing space, a form HexStringToByteArray reads back.
        /// </summary>
        public string ByteArrayToHexString(byte[] data)
        {
            var sb = new StringBuilder(data.Length * 3);
            foreach (var b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Spaces are removed and the text is read in pairs; integer division drops an odd trailing
        /// digit, so "0A F" yields one byte, 0x0A.
        /// </summary>
        public byte[] HexStringToByteArray(string strHexTyped)
        {
            string hexString = strHexTyped.Replace(" ", "");
            int nbBytes = hexString.Length / 2;
            byte[] bytes = new byte[nbBytes];
            try
            {
                for (int i = 0; i < nbBytes; i++)
                {
                    // The first Remove drops the digits before pair i and the second keeps only
                    // two characters; for "0AFF12" and i = 1 this gives "FF12" and then "FF".
                    byte b = Convert.ToByte(hexString.Remove(0, i * 2).Remove(2, hexString.Length - (i * 2 + 2)), 16);
                    bytes[i] = b;
                }
            }
            catch (Exception)
            {
            }
            // A pair that fails to convert ends the loop through the catch, so that byte and the
            // ones after it stay zero in the returned array.
            return bytes;
        }

        /// <summary>
        /// Expects digits only, with no spaces; each pair forms one byte, so "1F" gives (1 &lt;&lt;
        /// 4) + 15 = 31.
        /// </summary>
        public byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Character codes below 58 are digits (subtract 48), below 97 are uppercase letters
        /// (subtract 55, so 'A' = 65 gives 10), and the rest are taken as lowercase (subtract 87,
        /// so 'a' = 97 gives 10).
        /// </summary>
        public int GetHexVal(char hex)
        {
            int val = hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Returns true only when the final read of the OID equals expectedValue; valueFromSign
        /// holds the last value read, and timeout is set if the write or any read before the
        /// polling loop timed out.
        /// </summary>
        public bool SetOID_Int(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, int requestedValue, int expectedValue, out int valueFromSign, out bool timeout)
        {
            timeout = false;

            // moduleUri must be an IP literal and a port joined by ':'; an IPv6 literal would be
            // split at its first colon.
            string domain = moduleUri.Split(':')[0];
            string port = moduleUri.Split(':')[1];

            // For example, a message column with memory type 3 and index 1 becomes "<oid>.3.1";
            // with only an index of 5 it becomes "<oid>.5".
            string completeOid = oid;
            if (messageMemoryType != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, messageMemoryType);
            }

            if (oidIndex != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, oidIndex);
            }

            try
            {
                // Only a timeout is caught here, and it is just recorded, so the read-back still
                // runs; any other exception from the write leaves the method.
                Messenger.Set(VersionCode.V1,
                new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                new OctetString(writeCommunity),
                new List<Variable>() { new Variable(new ObjectIdentifier(completeOid), new Integer32(requestedValue)) }, 60000);
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                timeout = true;
            }

            valueFromSign = -1;
            int attempts = 0;
            bool succeeded = false;

            try
            {
                // int.TryParse yields 0 for a non-numeric answer, so a text reply counts as 0, not
                // -1, when compared below.
                int.TryParse(Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                            new OctetString(readCommunity),
                                            new List<Variable>() { new Variable(new ObjectIdentifier(completeOid)) },
                                            5000)[0].Data.ToString(),
                                            out valueFromSign);
                succeeded = true;
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                timeout = true;
            }
            catch (Exception)
            {
                valueFromSign = -1;
                succeeded = false;
            }

            // A read that succeeds but does not match still counts as failure.
            if (valueFromSign != expectedValue)
            {
                succeeded = false;
            }

            // Up to 120 more reads follow; a failed read waits 1 second but a mismatched one loops
            // at once, so the worst case of all reads timing out is about 120 × (5 s + 1 s) = 12
            // minutes.
            while ((valueFromSign != expectedValue) && (attempts < 120))
            {
                try
                {
                    int.TryParse(Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                            new OctetString(readCommunity),
                                            new List<Variable>() { new Variable(new ObjectIdentifier(completeOid)) },
                                            5000)[0].Data.ToString(),
                                            out valueFromSign);
                    succeeded = true;
                    if (valueFromSign != expectedValue)
                    {
                        succeeded = false;
                    }
                }
                catch
                {
                    Thread.Sleep(1000);
                }
                attempts++;
            }

            return succeeded;
        }

        /// <summary>
        /// Follows the same write-then-poll flow as SetOID_Int with OctetString values, but catches
        /// any exception from the write, and also accepts the sign reporting a ".bmp" name with
        /// "_bmp" or the value that was requested.
        /// </summary>
        public bool SetOID_String(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, string requestedValue, string expectedValue, out string valueFromSign, out bool timeout)
        {
            timeout = false;

            string domain = moduleUri.Split(':')[0];
            string port = moduleUri.Split(':')[1];

            string completeOid = oid;
            if (messageMemoryType != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, messageMemoryType);
            }

            if (oidIndex != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, oidIndex);
            }

            try
            {
                Messenger.Set(VersionCode.V1,
                            new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                            new OctetString(writeCommunity),
                            new List<Variable>() { new Variable(new ObjectIdentifier(completeOid), new OctetString(requestedValue)) }, 60000);
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                timeout = true;
            }
            catch (Exception)
            {
                valueFromSign = "";
            }

            valueFromSign = "";
            int attempts = 0;
            bool succeeded = false;

            try
            {
                IList<Variable> variables = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                            new OctetString(readCommunity),
                                            new List<Variable>() { new Variable(new ObjectIdentifier(completeOid)) },
                                            5000);
                // The first returned variable's data is compared as text.
                valueFromSign = variables[0].Data.ToString();
                succeeded = true;
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                timeout = true;
            }
            catch (Exception)
            {
                valueFromSign = "";
                succeeded = false;
            }

            // For example, if expectedValue is "logo.bmp" and the sign reports "logo_bmp",
            // requestedValue becomes "logo_bmp" and the method returns true at once.
            if (valueFromSign != expectedValue)
            {
                string underscoredExpectedValue = null;
                if (expectedValue.EndsWith(".bmp"))
                {
                    underscoredExpectedValue = expectedValue.Replace(".bmp", "_bmp");
                }
                if (expectedValue.EndsWith(".BMP"))
                {
                    underscoredExpectedValue = expectedValue.Replace(".BMP", "_BMP");
                }
                if (underscoredExpectedValue == valueFromSign)
                {
                    requestedValue = underscoredExpectedValue;
                }

                // A read equal to requestedValue, even when it differs from expectedValue, also
                // ends the method with success and skips polling.
                if (valueFromSign != requestedValue)
                {
                    succeeded = false;
                }
                else
                {
                    return true;
                }
            }

            // Polling compares only with expectedValue, not with the underscored or requested
            // forms, using the same limits as SetOID_Int.
            while ((valueFromSign != expectedValue) && (attempts < 120))
            {
                try
                {
                    IList<Variable> variables = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                            new OctetString(readCommunity),
                                            new List<Variable>() { new Variable(new ObjectIdentifier(completeOid)) },
                                            5000);
                    valueFromSign = variables[0].Data.ToString();
                    succeeded = true;
                    if (valueFromSign != expectedValue)
                    {
                        succeeded = false;
                    }
                }
                catch
                {
                    Thread.Sleep(1000);
                }
                attempts++;
            }

            return succeeded;
        }

        /// <summary>
        /// Writes the hex text as raw bytes once with no read-back, returns true only when the
        /// write returns without an exception, and always leaves valueFromSign empty.
        /// </summary>
        public bool SetOID_ByteString(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,
                string oid, int? messageMemoryType, int? oidIndex, string requestedValue, string expectedValue, out string valueFromSign, out bool timeout)
        {
            timeout = false;

            string domain = moduleUri.Split(':')[0];
            string port = moduleUri.Split(':')[1];

            // Spaces in requestedValue are allowed; invalid hex gives zero bytes from that point
            // instead of an exception.
            byte[] requestedValueInBytes = HexStringToByteArray(requestedValue);

            string completeOid = oid;
            if (messageMemoryType != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, messageMemoryType);
            }

            if (oidIndex != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, oidIndex);
            }

            bool ret = false;
            try
            {
                Messenger.Set(VersionCode.V1,
                            new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                            new OctetString(writeCommunity),
                            new List<Variable>() { new Variable(
                                                        new ObjectIdentifier(completeOid),
                                                        new OctetString(requestedValueInBytes)) }, 60000);
                ret = true;
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                timeout = true;
            }
            catch (Exception)
            {
                valueFromSign = "";
            }
            valueFromSign = "";
            return ret;
        }

        /// <summary>
        /// Retreives the value of an OID.
        /// </summary>
        /// <param name="moduleUri">Domain of the sign.</param>
        /// <param name="snmpVersion">Version of Snmp used.</param>
        /// <param name="readCommunity">Read community.</param>
        /// <param name="oid">OID used.</param>
        /// <param name="messageMemoryType">Kind of the memory used to store messages.</param>
        /// <param name="oidIndex">Index used for the OID.</param>
        /// <param name="valueFromSign">Result.</param>
        /// <returns>Returns True or false if the command works or not !</returns>
        public bool GetOID(string moduleUri, SnmpVersion snmpVersion, string readCommunity,
                string oid, int? messageMemoryType, int? oidIndex, out string valueFromSign)
        {
            // Reads one OID, retrying until a read succeeds; on failure the result is false and
            // valueFromSign is null.
            string domain = moduleUri.Split(':')[0];
            string port = moduleUri.Split(':')[1];

            string completeOid = SetCompleteOid(oid, messageMemoryType, oidIndex);

            valueFromSign = "";
            int attempts = 0;
            bool succeeded = false;

            // Using <= 10 allows up to 11 attempts.
            while (!succeeded && attempts <= 10)
            {
                try
                {
                    IList<Variable> variables = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                                                new OctetString(readCommunity),
                                                                new List<Variable>() { new Variable(new ObjectIdentifier(completeOid)) },
                                                                5000);
                    // A null list counts as a failed attempt and is retried with no pause.
                    if (variables == null)
                    {
                        valueFromSign = null;
                        succeeded = false;
                    }
                    else
                    {
                        // Only the first returned variable is used.
                        valueFromSign = variables[0].Data.ToString();
                        succeeded = true;
                    }

                }
                catch (ErrorException)
                {
                    // An error status from the agent is retried at once, while other failures,
                    // timeouts included, wait 1 second first.
                    valueFromSign = null;
                    succeeded = false;
                }
                catch (Exception)
                {
                    succeeded = false;
                    valueFromSign = null;
                    Thread.Sleep(1000);
                }
                attempts++;
            }

            return succeeded;
        }

        /// <summary>
        /// Retreives the value of a list of OIDs.
        /// </summary>
        /// <param name="moduleUri">Domain of the sign.</param>
        /// <param name="snmpVersion">Version of Snmp used.</param>
        /// <param name="readCommunity">Read community.</param>
        /// <param name="oids">List of OID used.</param>
        /// <param name="messageMemoryType">Kind of the memory used to store messages.</param>
        /// <param name="oidIndex">Index used for the OID.</param>
        /// <param name="valuesFromSign">Dictionary for oid and values.</param>
        /// <returns>Returns True or false if the command works or not !</returns>
        public bool GetOIDs(string moduleUri, SnmpVersion snmpVersion, string readCommunity,
            List<string> oids, int? messageMemoryType, int? oidIndex, out Dictionary<string, string> valuesFromSign, out bool timeout)
        {
            timeout = false;

            // The same split rule as the setters applies, after trailing whitespace is removed.
            string domain = moduleUri.TrimEnd().Split(':')[0];
            string port = moduleUri.TrimEnd().Split(':')[1];

            List<Variable> lstVariable = new List<Variable>();

            // Get list of all oids to be called
            foreach (string oid in oids)
            {
                // Every OID gets the same memory type and index, so one call reads one row across
                // several columns.
                string completeOid = SetCompleteOid(oid, messageMemoryType, oidIndex);

                lstVariable.Add(new Variable(new ObjectIdentifier(completeOid)));
            }

            bool goMultiCall = false;

            // Make a snmp call to get all values at one
            valuesFromSign = new Dictionary<string, string>();
            int attempts = 0;
            bool succeeded = false;
            // Up to 10 batch attempts; each starts with a new dictionary so a failed attempt
            // leaves no partial entries.
            while (!succeeded && attempts < 10)
            {
                valuesFromSign = new Dictionary<string, string>();

                try
                {
                    IList<Variable> variables = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(domain), int.Parse(port)),
                                                                    new OctetString(readCommunity), lstVariable, 5000);


                    if (variables == null)
                    {
                        valuesFromSign = null;
                        succeeded = false;
                    }
                    else
                    {
                        // Cleared so that a success after an earlier timeout reports no timeout.
                        timeout = false;
                        foreach (Variable variable in variables)
                        {
                            // Keys are the OIDs as the agent echoes them; a duplicate OID in the
                            // request makes Add throw, which the general catch treats as a failed
                            // attempt.
                            valuesFromSign.Add(variable.Id.ToString(), variable.Data.ToString());
                        }

                        succeeded = true;
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    timeout = true;
                    valuesFromSign = null;
                    succeeded = false;
                }
                catch (ErrorException)
                {
                    valuesFromSign = null;
                    succeeded = false;
                    // Once set, this flag is never cleared, so the per-OID fallback runs even when
                    // a later batch attempt succeeds.
                    goMultiCall = true;
                }
                catch (Exception)
                {
                    succeeded = false;
                    valuesFromSign = null;
                    Thread.Sleep(1000);
                }
                attempts++;
            }

            if (goMultiCall)
            {
                // The fallback replaces both the result and the dictionary, while timeout keeps
                // the value from the last batch attempt.
                succeeded = GetOIDsMultipleCalls(moduleUri, snmpVersion, readCommunity, oids, messageMemoryType, oidIndex, out valuesFromSign);
            }

            return succeeded;
        }

        /// <summary>
        /// Returns true if any single read succeeded, because results are combined with |=; OIDs
        /// that failed map to null, and each read can take up to 11 GetOID attempts.
        /// </summary>
        public bool GetOIDsMultipleCalls(string moduleUri, SnmpVersion snmpVersion, string readCommunity,
            List<string> oids, int? messageMemoryType, int? oidIndex, out Dictionary<string, string> valuesFromSign)
        {
            valuesFromSign = new Dictionary<string, string>();

            bool res = false;
            foreach (var oid in oids)
            {
                string val;
                res |= GetOID(moduleUri, snmpVersion, readCommunity, oid, messageMemoryType, oidIndex, out val);
                // Keys are the requested OID text built by SetCompleteOid rather than the agent's
                // echo; a duplicate OID in oids makes Add throw out of the method.
                valuesFromSign.Add(SetCompleteOid(oid, messageMemoryType, oidIndex), val);
            }

            return res;
        }

        /// <summary>
        /// Builds the complete OID from the base OID, the memory type and the index.
        /// </summary>
        private string SetCompleteOid(string oid, int? messageMemoryType, int? oidIndex)
        {
            // The memory type is appended before the index, so ("X", 3, 5) gives "X.3.5", ("X",
            // null, 5) gives "X.5", and two nulls return oid unchanged.
            string completeOid = oid;
            if (messageMemoryType != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, messageMemoryType);
            }

            if (oidIndex != null)
            {
                completeOid = string.Format("{0}.{1}", completeOid, oidIndex);
            }

            return completeOid;
        }
    }
}
