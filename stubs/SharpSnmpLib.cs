// Stand-in for Lextm.SharpSnmpLib (not served here): the SNMPv1 data types, messages and Messenger calls
// that Protocol/Utils.cs makes, written from those callers. The sign simulator answers with the same SnmpMessage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Only V1 is defined in this stub; the library's VersionCode also has V2 and V3, so code built
    /// on this stub can speak only SNMPv1.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0
    }

    /// <summary>
    /// A value of a variable binding, able to write itself in BER.
    /// </summary>
    public interface ISnmpData
    {
        byte[] ToBytes();
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int value;

        public Integer32(int value)
        {
            this.value = value;
        }

        public int ToInt32() => value;

        public byte[] ToBytes()
        {
            var content = BitConverter.GetBytes(value).Reverse().ToList();
            while (content.Count > 1 && ((content[0] == 0x00 && content[1] < 0x80) || (content[0] == 0xFF && content[1] >= 0x80)))
            {
                content.RemoveAt(0);
            }
            return Ber.Encode(Ber.Integer, content.ToArray());
        }

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        public OctetString(byte[] raw)
        {
            this.raw = raw;
        }

        public byte[] GetRaw() => raw;

        public byte[] ToBytes() => Ber.Encode(Ber.OctetString, raw);

        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    public sealed class Null : ISnmpData
    {
        public byte[] ToBytes() => Ber.Encode(Ber.Null, new byte[0]);
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] arcs;

        /// <param name="text">Dotted arcs; a leading dot, as some callers write, is accepted.</param>
        public ObjectIdentifier(string text)
        {
            arcs = text.TrimStart('.').Split('.').Select(arc => uint.Parse(arc, CultureInfo.InvariantCulture)).ToArray();
        }

        internal ObjectIdentifier(byte[] content)
        {
            var decoded = new List<uint>();
            uint arc = 0;
            foreach (byte b in content)
            {
                arc = (arc << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    if (decoded.Count == 0)
                    {
                        decoded.Add(Math.Min(arc / 40, 2));
                        decoded.Add(arc - (decoded[0] * 40));
                    }
                    else
                    {
                        decoded.Add(arc);
                    }
                    arc = 0;
                }
            }
            arcs = decoded.ToArray();
        }

        public byte[] ToBytes()
        {
            var content = new List<byte>();
            var values = new[] { (arcs[0] * 40) + arcs[1] }.Concat(arcs.Skip(2));
            foreach (uint value in values)
            {
                var group = new List<byte> { (byte)(value & 0x7F) };
                for (uint rest = value >> 7; rest > 0; rest >>= 7)
                {
                    group.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                }
                content.AddRange(group);
            }
            return Ber.Encode(Ber.ObjectIdentifier, content.ToArray());
        }

        public override string ToString() => string.Join(".", arcs);
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }

    /// <summary>
    /// An SNMPv1 message as RFC 1157 defines it, encoded in BER: the one encoding of the Messenger and of the sign simulator.
    /// </summary>
    public sealed class SnmpMessage
    {
        public const byte GetRequest = 0xA0;
        public const byte GetResponse = 0xA2;
        public const byte SetRequest = 0xA3;
        public const int NoSuchName = 2;

        public SnmpMessage(VersionCode version, OctetString community, byte pduType, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            Version = version;
            Community = community;
            PduType = pduType;
            RequestId = requestId;
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
            Variables = variables;
        }

        public VersionCode Version { get; }
        public OctetString Community { get; }
        public byte PduType { get; }
        public int RequestId { get; }
        public int ErrorStatus { get; }
        public int ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        /// <summary>
        /// The GetResponse to this request.
        /// </summary>
        public SnmpMessage Reply(int errorStatus, int errorIndex, IList<Variable> variables)
            => new SnmpMessage(Version, Community, GetResponse, RequestId, errorStatus, errorIndex, variables);

        public byte[] ToBytes()
        {
            var bindings = Variables.SelectMany(v => Ber.Encode(Ber.Sequence, v.Id.ToBytes().Concat(v.Data.ToBytes()).ToArray())).ToArray();
            var pdu = new Integer32(RequestId).ToBytes()
                .Concat(new Integer32(ErrorStatus).ToBytes())
                .Concat(new Integer32(ErrorIndex).ToBytes())
                .Concat(Ber.Encode(Ber.Sequence, bindings));
            var message = new Integer32((int)Version).ToBytes()
                .Concat(Community.ToBytes())
                .Concat(Ber.Encode(PduType, pdu.ToArray()));
            return Ber.Encode(Ber.Sequence, message.ToArray());
        }

        public static SnmpMessage Parse(byte[] bytes)
        {
            var message = new Ber(Ber.Read(new MemoryStream(bytes), out _));
            var version = (VersionCode)message.ReadInteger();
            var community = new OctetString(message.Read(out _));
            var pdu = new Ber(message.Read(out byte pduType));
            int requestId = pdu.ReadInteger();
            int errorStatus = pdu.ReadInteger();
            int errorIndex = pdu.ReadInteger();
            var bindings = new Ber(pdu.Read(out _));
            var variables = new List<Variable>();
            while (!bindings.AtEnd)
            {
                var binding = new Ber(bindings.Read(out _));
                var id = new ObjectIdentifier(binding.Read(out _));
                var content = binding.Read(out byte type);
                // This stub decodes only INTEGER, OCTET STRING, OBJECT IDENTIFIER and NULL values,
                // and any other BER type throws NotSupportedException. The library also decodes
                // further SNMP types, such as Counter32, Gauge32 and TimeTicks.
                ISnmpData data = type == Ber.Integer ? new Integer32(Ber.ToInteger(content))
                    : type == Ber.OctetString ? new OctetString(content)
                    : type == Ber.ObjectIdentifier ? new ObjectIdentifier(content)
                    : type == Ber.Null ? new Null()
                    : throw new NotSupportedException($"BER type 0x{type:X2}");
                variables.Add(new Variable(id, data));
            }
            return new SnmpMessage(version, community, pduType, requestId, errorStatus, errorIndex, variables);
        }
    }

    /// <summary>
    /// Basic Encoding Rules: type, length, contents.
    /// </summary>
    internal sealed class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte Null = 0x05;
        public const byte ObjectIdentifier = 0x06;
        public const byte Sequence = 0x30;

        private readonly MemoryStream stream;

        public Ber(byte[] content)
        {
            stream = new MemoryStream(content);
        }

        public bool AtEnd => stream.Position >= stream.Length;

        public byte[] Read(out byte type) => Read(stream, out type);

        public int ReadInteger() => ToInteger(Read(out _));

        public static byte[] Encode(byte type, byte[] content)
        {
            var length = new List<byte>();
            if (content.Length < 0x80)
            {
                length.Add((byte)content.Length);
            }
            else
            {
                for (int rest = content.Length; rest > 0; rest >>= 8)
                {
                    length.Insert(0, (byte)(rest & 0xFF));
                }
                length.Insert(0, (byte)(0x80 | length.Count));
            }
            return new[] { type }.Concat(length).Concat(content).ToArray();
        }

        public static byte[] Read(Stream stream, out byte type)
        {
            type = (byte)stream.ReadByte();
            int length = stream.ReadByte();
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | stream.ReadByte();
                }
            }
            var content = new byte[length];
            stream.ReadExactly(content);
            return content;
        }

        public static int ToInteger(byte[] content)
        {
            int value = (content[0] & 0x80) != 0 ? -1 : 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// No answer came within the timeout.
    /// </summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The agent answered with a non-zero error-status.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message)
        {
        }
    }

    public static class Messenger
    {
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
            => Request(new SnmpMessage(version, community, SnmpMessage.GetRequest, Random.Shared.Next(), 0, 0, variables), endpoint, timeout);

        public static IList<Variable> Set(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
            => Request(new SnmpMessage(version, community, SnmpMessage.SetRequest, Random.Shared.Next(), 0, 0, variables), endpoint, timeout);

        /// <summary>
        /// Sends the request over UDP and waits up to the timeout (milliseconds) for the GetResponse with its request id.
        /// </summary>
        private static IList<Variable> Request(SnmpMessage request, IPEndPoint endpoint, int timeout)
        {
            using (var udp = new UdpClient(endpoint.AddressFamily))
            {
                udp.Connect(endpoint);
                udp.Send(request.ToBytes());
                var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (true)
                {
                    var remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (remaining <= 0)
                    {
                        throw new TimeoutException($"No answer from {endpoint} in {timeout} ms");
                    }
                    udp.Client.ReceiveTimeout = remaining;
                    IPEndPoint from = null;
                    byte[] answer;
                    try
                    {
                        answer = udp.Receive(ref from);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                    {
                        throw new TimeoutException($"No answer from {endpoint} in {timeout} ms");
                    }

                    var response = SnmpMessage.Parse(answer);
                    if (response.PduType != SnmpMessage.GetResponse || response.RequestId != request.RequestId)
                    {
                        continue;
                    }
                    if (response.ErrorStatus != 0)
                    {
                        throw new ErrorException($"Error status {response.ErrorStatus} at index {response.ErrorIndex} from {endpoint}");
                    }
                    return response.Variables;
                }
            }
        }
    }
}
