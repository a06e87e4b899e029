using System;
using System.Numerics;

namespace Licensing2
{
    internal partial class LicenseHelper
    {
        /// <summary>
        /// Unsigned number kept as little-endian 32-bit words; System.Numerics.BigInteger does the
        /// arithmetic. Bytes come in and go out big-endian, as in RSAParameters.
        /// </summary>
        internal partial class BigNumber
        {
            internal enum BigNumberSign
            {
                Negative = -1,
                Zero = 0,
                Positive = 1
            }

            /// <summary>
            /// Input is read as unsigned big-endian, so a leading byte of 0x80 or more never gives
            /// a negative value.
            /// </summary>
            public BigNumber(byte[] bytes) : this(new BigInteger(bytes, true, true))
            {
            }

            private BigNumber(BigInteger value)
            {
                byte[] bytes = value.ToByteArray(true, false);
                // Rounds up to whole words and keeps at least one, so zero becomes one zero word.
                // For example, 5 bytes give (5 + 3) / 4 = 2 words.
                uint size = (uint)Math.Max(1, (bytes.Length + 3) / 4);
                uint[] words = new uint[size];
                for (int index = 0; index < bytes.Length; index++)
                {
                    // Byte i goes to word i / 4 at bit 8 * (i % 4); byte 5 lands in word 1, bits 8
                    // to 15.
                    words[index / 4] |= (uint)bytes[index] << (8 * (index % 4));
                }
                Words = words;
                WordCount = size;
            }

            private BigInteger ToBigInteger()
            {
                byte[] bytes = new byte[WordCount * 4];
                for (int index = 0; index < bytes.Length; index++)
                {
                    bytes[index] = (byte)(((uint[])Words)[index / 4] >> (8 * (index % 4)));
                }
                return new BigInteger(bytes, true, false);
            }

            public byte[] ToByteArray()
            {
                // Leading zero bytes are dropped, so the output may be shorter than the bytes the
                // value was built from.
                return ToBigInteger().ToByteArray(true, true);
            }

            public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
            {
                return new BigNumber(BigInteger.ModPow(ToBigInteger(), exponent.ToBigInteger(), modulus.ToBigInteger()));
            }

            public static bool operator >=(BigNumber left, BigNumber right)
            {
                return left.ToBigInteger() >= right.ToBigInteger();
            }

            public static bool operator <=(BigNumber left, BigNumber right)
            {
                return left.ToBigInteger() <= right.ToBigInteger();
            }
        }
    }
}
