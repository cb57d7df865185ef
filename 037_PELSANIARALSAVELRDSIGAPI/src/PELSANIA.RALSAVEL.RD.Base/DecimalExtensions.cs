using System;

namespace PELSANIA.RALSAVEL.RD.Base
{
    /// <summary>
    /// Decimal to and from its 16 bytes (the four 32-bit parts of decimal.GetBits, in machine byte order).
    /// </summary>
    public static class DecimalExtensions
    {
        public static byte[] GetBytes(this decimal value)
        {
            int[] bits = decimal.GetBits(value);
            byte[] result = new byte[16];
            for (int i = 0; i < 4; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(bits[i]), 0, result, i * 4, 4);
            return result;
        }

        public static decimal ToDecimal(this byte[] value)
        {
            int[] bits = new int[4];
            for (int i = 0; i < 4; i++)
                bits[i] = BitConverter.ToInt32(value, i * 4);
            return new decimal(bits);
        }
    }
}
