// Stand-in for one NTCIP 1203 DMS sign module (the device, which can't be had here). A plain store of the module's
// objects, read from a values file of lines "OID TYPE VALUE" (TYPE i: integer, s: string, x: hex bytes; # comments),
// answering SNMPv1 Get and Set, plus what NTCIP 1203 makes a sign do that the adapter waits for: the message and
// graphic status requests, the CRCs they compute, and the activation of a message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;

namespace SignSimulator
{
    public sealed class SignModule : IDisposable
    {
        private const string MessageTable = "1.3.6.1.4.1.1206.4.2.3.5.8.1.";
        private const string GraphicTable = "1.3.6.1.4.1.1206.4.2.3.10.6.1.";
        private const string GraphicBitmap = "1.3.6.1.4.1.1206.4.2.3.10.7.1.3.";
        private const string ActivateMessage = "1.3.6.1.4.1.1206.4.2.3.6.3.0";
        private const string ActivateMsgError = "1.3.6.1.4.1.1206.4.2.3.6.17.0";
        private const string ShortErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.1.0";
        private const int MessageError = 128;

        private readonly Dictionary<string, ISnmpData> objects = new Dictionary<string, ISnmpData>();
        private readonly UdpClient udp;

        public SignModule(IPEndPoint endpoint, string valuesFile)
        {
            foreach (string line in File.ReadAllLines(valuesFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                string[] fields = line.Split(' ', 3);
                string value = fields.Length > 2 ? fields[2] : "";
                objects[fields[0]] = fields[1] == "i" ? new Integer32(int.Parse(value, CultureInfo.InvariantCulture))
                    : fields[1] == "x" ? new OctetString(Convert.FromHexString(value.Replace(" ", "")))
                    : (ISnmpData)new OctetString(value);
            }
            udp = new UdpClient(endpoint);
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        /// <summary>
        /// The object stored under the OID, as an SNMP Set would store it.
        /// </summary>
        public ISnmpData this[string oid]
        {
            get
            {
                lock (objects)
                {
                    return objects[oid];
                }
            }
            set
            {
                lock (objects)
                {
                    Store(oid, value);
                }
            }
        }

        public void Dispose() => udp.Dispose();

        private async Task Serve()
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                byte[] answer = Answer(SnmpMessage.Parse(received.Buffer)).ToBytes();
                await udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
            }
        }

        private SnmpMessage Answer(SnmpMessage request)
        {
            lock (objects)
            {
                var variables = new List<Variable>();
                for (int i = 0; i < request.Variables.Count; i++)
                {
                    string oid = request.Variables[i].Id.ToString();
                    if (request.PduType == SnmpMessage.SetRequest)
                    {
                        // This stub stores a Set of any OID, including one absent from the values
                        // file, and checks neither type nor range. An SNMPv1 agent answers
                        // noSuchName or badValue to such writes.
                        Store(oid, request.Variables[i].Data);
                    }
                    else if (!objects.ContainsKey(oid))
                    {
                        return request.Reply(SnmpMessage.NoSuchName, i + 1, request.Variables);
                    }
                    variables.Add(new Variable(request.Variables[i].Id, objects[oid]));
                }
                return request.Reply(0, 0, variables);
            }
        }

        private void Store(string oid, ISnmpData data)
        {
            objects[oid] = data;
            if (oid.StartsWith(MessageTable + "9."))
            {
                // dmsMessageStatus.type.n: modifyReq, validateReq, notUsedReq
                string row = oid.Substring((MessageTable + "9.").Length);
                switch (Int(oid))
                {
                    case 6:
                        objects[oid] = new Integer32(2);
                        break;
                    // In this stub, validateReq makes the row valid (4) at once, without checking
                    // the MULTI string. NTCIP 1203 has a sign pass through validating (3) and end
                    // in error (5) when the message is not valid.
                    case 7:
                        objects[oid] = new Integer32(4);
                        objects[MessageTable + "5." + row] = new Integer32(Crc16X25(Raw(MessageTable + "3." + row)
                            .Append((byte)Int(MessageTable + "6." + row)).Append((byte)Int(MessageTable + "7." + row))));
                        break;
                    case 8:
                        objects[oid] = new Integer32(1);
                        break;
                }
            }
            else if (oid.StartsWith(GraphicTable + "10."))
            {
                // dmsGraphicStatus.n: modifyReq, readyForUseReq, notUsedReq
                string n = oid.Substring((GraphicTable + "10.").Length);
                switch (Int(oid))
                {
                    case 7:
                        objects[oid] = new Integer32(2);
                        break;
                    case 8:
                        objects[oid] = new Integer32(4);
                        var graphic = new List<byte> { (byte)Int(GraphicTable + "2." + n) };
                        graphic.AddRange(BigEndian16(Int(GraphicTable + "4." + n)));
                        graphic.AddRange(BigEndian16(Int(GraphicTable + "5." + n)));
                        graphic.Add((byte)Int(GraphicTable + "6." + n));
                        graphic.Add((byte)Int(GraphicTable + "8." + n));
                        graphic.AddRange(Raw(GraphicTable + "9." + n));
                        for (int block = 1; objects.ContainsKey(GraphicBitmap + n + "." + block); block++)
                        {
                            graphic.AddRange(Raw(GraphicBitmap + n + "." + block));
                        }
                        objects[GraphicTable + "7." + n] = new Integer32(Crc16X25(graphic));
                        break;
                    case 9:
                        objects[oid] = new Integer32(1);
                        break;
                }
            }
            else if (oid == ActivateMessage)
            {
                // duration (2), priority (1), memory type (1), message number (2), CRC (2), source address (4)
                byte[] code = Raw(oid);
                string row = code[3] + "." + ((code[4] << 8) | code[5]);
                bool match = objects.ContainsKey(MessageTable + "5." + row) && Int(MessageTable + "5." + row) == ((code[6] << 8) | code[7]);
                if (match)
                {
                    // MULTI string, owner, CRC, beacon, pixel service, run-time priority into the current buffer
                    foreach (int column in new[] { 3, 4, 5, 6, 7, 8 })
                    {
                        objects[MessageTable + column + ".5.1"] = objects[MessageTable + column + "." + row];
                    }
                }
                // In this stub, any failed activation, including one for a missing row, reports
                // crc (7), and only the row's existence and its CRC are checked. An NTCIP 1203
                // sign also checks things such as message status and priority, and reports an
                // error code of its own for each.
                objects[ActivateMsgError] = new Integer32(match ? 2 : 7);
                objects[ShortErrorStatus] = new Integer32(match ? Int(ShortErrorStatus) & ~MessageError : Int(ShortErrorStatus) | MessageError);
            }
        }

        private int Int(string oid) => ((Integer32)objects[oid]).ToInt32();

        private byte[] Raw(string oid) => ((OctetString)objects[oid]).GetRaw();

        private static byte[] BigEndian16(int value) => new[] { (byte)(value >> 8), (byte)value };

        /// <summary>
        /// CRC-16 of ISO/IEC 3309 (X-25), computed here and not by the adapter's code.
        /// </summary>
        private static int Crc16X25(IEnumerable<byte> data)
        {
            int crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            return crc ^ 0xFFFF;
        }
    }
}
