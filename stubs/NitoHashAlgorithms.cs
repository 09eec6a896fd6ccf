// Stand-in for Nito.HashAlgorithms (not served here): the two CRC-16 definitions that CRC.cs and DMSMessage.cs use,
// handing the computation on to SabreTools.Hashing.
using System;
using System.IO;
using System.Security.Cryptography;
using SabreTools.Hashing;

namespace Nito.HashAlgorithms
{
    public sealed class CRC16 : HashAlgorithm
    {
        private readonly Definition definition;
        private readonly MemoryStream data = new MemoryStream();

        private CRC16(Definition definition)
        {
            this.definition = definition;
            HashSizeValue = 16;
        }

        public override void Initialize() => data.SetLength(0);

        protected override void HashCore(byte[] array, int ibStart, int cbSize) => data.Write(array, ibStart, cbSize);

        /// <summary>
        /// SabreTools gives the CRC little-endian. The callers reverse X25's hash and read CcittFalse's as it is,
        /// both with BitConverter: X25's is handed out big-endian so that both read as the CRC's value.
        /// </summary>
        protected override byte[] HashFinal()
        {
            byte[] hash = HashTool.GetByteArrayHashArray(data.ToArray(), definition.HashType);
            if (definition.BigEndian)
            {
                Array.Reverse(hash);
            }
            return hash;
        }

        public sealed class Definition
        {
            private Definition(HashType hashType, bool bigEndian)
            {
                HashType = hashType;
                BigEndian = bigEndian;
            }

            /// <summary>
            /// CRC-16/IBM-SDLC, the CRC of ISO/IEC 3309 that NTCIP 1203 names.
            /// </summary>
            public static Definition X25 { get; } = new Definition(HashType.CRC16_IBMSDLC, true);

            /// <summary>
            /// CRC-16/IBM-3740.
            /// </summary>
            public static Definition CcittFalse { get; } = new Definition(HashType.CRC16_IBM3740, false);

            internal HashType HashType { get; }

            internal bool BigEndian { get; }

            public CRC16 Create() => new CRC16(this);
        }
    }
}
