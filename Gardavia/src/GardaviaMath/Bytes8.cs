/*
 * Holds eight raw bytes and reinterprets them as a double, a long or a float through implicit
 * conversions built on BitConverter, so a value converted in and back out keeps its exact bits.
 * Equality and the hash both go through the long conversion, so two values are equal exactly when
 * all eight bytes match. A double 0.0 and -0.0 therefore compare unequal, while two NaNs with the
 * same bits compare equal.
 */
namespace Gardavia.GardaviaMath
{
    public struct Bytes8 : IEquatable<Bytes8>
    {
        /// <summary>
        /// Byte1 maps to array index 0 and Byte8 to index 7, and BitConverter uses the machine's
        /// byte order. On a little-endian machine, for example, the long 1 gives Byte1 = 1 and all
        /// other bytes 0.
        /// </summary>
        public byte Byte1;
        public byte Byte2;
        public byte Byte3;
        public byte Byte4;
        public byte Byte5;
        public byte Byte6;
        public byte Byte7;
        public byte Byte8;

        //哈希值计算
        public override readonly int GetHashCode() => ((long)this).GetHashCode();

        public readonly bool Equals(Bytes8 other)
        {
            return (long)this == (long)other;
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is Bytes8 bin8 && Equals(bin8);
        }

        public static bool operator ==(Bytes8 left, Bytes8 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Bytes8 left, Bytes8 right)
        {
            return !(left == right);
        }

        public static implicit operator double(Bytes8 bin8)
        {
            var Bytes = new byte[] { bin8.Byte1, bin8.Byte2, bin8.Byte3, bin8.Byte4, bin8.Byte5, bin8.Byte6, bin8.Byte7, bin8.Byte8 };
            return BitConverter.ToDouble(Bytes);
        }

        public static implicit operator Bytes8(double num)
        {
            var Bytes = BitConverter.GetBytes(num);
            return new()
            {
                Byte1 = Bytes[0],
                Byte2 = Bytes[1],
                Byte3 = Bytes[2],
                Byte4 = Bytes[3],
                Byte5 = Bytes[4],
                Byte6 = Bytes[5],
                Byte7 = Bytes[6],
                Byte8 = Bytes[7],
            };
        }

        public static implicit operator long(Bytes8 bin8)
        {
            var Bytes = new byte[] { bin8.Byte1, bin8.Byte2, bin8.Byte3, bin8.Byte4, bin8.Byte5, bin8.Byte6, bin8.Byte7, bin8.Byte8 };
            return BitConverter.ToInt64(Bytes);
        }

        public static implicit operator Bytes8(long num)
        {
            var Bytes = BitConverter.GetBytes(num);
            return new()
            {
                Byte1 = Bytes[0],
                Byte2 = Bytes[1],
                Byte3 = Bytes[2],
                Byte4 = Bytes[3],
                Byte5 = Bytes[4],
                Byte6 = Bytes[5],
                Byte7 = Bytes[6],
                Byte8 = Bytes[7],
            };
        }

        /// <summary>
        /// The eight bytes are read as a double and then narrowed, so bits that came from a long
        /// are read as a double, not as an integer.
        /// </summary>
        public static implicit operator float(Bytes8 bin8)
        {
            var Bytes = new byte[] { bin8.Byte1, bin8.Byte2, bin8.Byte3, bin8.Byte4, bin8.Byte5, bin8.Byte6, bin8.Byte7, bin8.Byte8 };
            return (float)BitConverter.ToDouble(Bytes);
        }

        /// <summary>
        /// The float is widened to double before its bytes are taken, matching the read above, so
        /// 1.5f stores the same bytes as 1.5 and comes back as 1.5f.
        /// </summary>
        public static implicit operator Bytes8(float num)
        {
            var Bytes = BitConverter.GetBytes((double)num);
            return new()
            {
                Byte1 = Bytes[0],
                Byte2 = Bytes[1],
                Byte3 = Bytes[2],
                Byte4 = Bytes[3],
                Byte5 = Bytes[4],
                Byte6 = Bytes[5],
                Byte7 = Bytes[6],
                Byte8 = Bytes[7],
            };
        }
    }
}
