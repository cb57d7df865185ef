/*
 * Encodes values in SSH wire form. Byte strings and multiple-precision integers become a four-byte
 * length followed by their bytes, and booleans become one byte. Each method returns its encoded
 * array, and the methods share no state.
 */
namespace SBSSHUtils
{
    using SBSSHConstants;
    
    using SBUtils;
    using System;

    public partial class __Global
    {
        internal const int MAX_STRING_SIZE = 0x8000;

        public static byte[] WriteString(byte[] S, bool AddZero = false)
        {
            uint sLength;
            byte[] newS;
            bool releaseS = false;
            // With AddZero set, a first byte of 0x80 or more gets a zero byte in front so its high
            // bit is not read as a sign; for example, {0x90, 0x01} becomes {0x00, 0x90, 0x01}.
            if (AddZero && (S[0] >= 0x80))
            {
                newS = SBUtils.__Global.SBConcatArrays((byte) 0, S);
                releaseS = true;
            }
            else
            {
                newS = S;
            }
            sLength = (uint) ((newS != null) ? newS.Length : 0);
            byte[] result = null;
            SBUtils.__Global.SetLength(ref result, (int) (sLength + 4));
            // The length goes out big-endian, most significant byte first, so a length of 3 gives
            // 00 00 00 03, and the data follows from offset 4.
            result[0] = (byte) (sLength >> 0x18);
            result[1] = (byte) ((sLength >> 0x10) & 0xff);
            result[2] = (byte) ((sLength >> 8) & 0xff);
            result[3] = (byte) (sLength & 0xff);
            if (sLength > 0)
            {
                SBUtils.__Global.SBMove(newS, 0, result, 4, (int) sLength);
            }
            // Only the temporary copy made for the zero prefix is released; the caller's S is left
            // as it was.
            if (releaseS)
            {
                SBUtils.__Global.ReleaseArray(ref newS);
            }
            return result;
        }

        public static byte[] WriteSSH2MPInt(byte[] P, int Size)
        {
            byte[] result = null;
            int i;
            int j;
            if (Size == 0)
            {
                SBUtils.__Global.SetLength(ref result, 2);
                result[0] = 0;
                result[1] = 0;
            }
            j = 0;
            // Skips leading zero bytes so the integer uses its shortest form, with Size shrinking
            // to the count of significant bytes.
            while ((Size > 0) && (P[0 + j] == 0))
            {
                j++;
                Size--;
            }
            // If the first kept byte has its high bit set, the length counts one extra byte and a
            // zero byte is appended before the data. For example, P = {00, 80, 01} with Size 3
            // gives j = 1 and Size 2, then a header for 3, then 00 80 01.
            if ((Size > 0) && ((P[0 + j] >> 7) == 1))
            {
                result = SBUtils.__Global.GetBytes32((uint) (Size + 1));
                int resultLength = (result != null) ? result.Length : 0;
                SBUtils.__Global.SetLength(ref result, resultLength + 1);
                result[((result != null) ? result.Length : 0) - 1] = 0;
            }
            else
            {
                result = SBUtils.__Global.GetBytes32((uint) Size);
            }
            // i is the header length, including the zero byte if one was added, and the
            // significant bytes from P[j] are copied after it.
            i = (result != null) ? result.Length : 0;
            SBUtils.__Global.SetLength(ref result, i + Size);
            SBUtils.__Global.SBMove(P, j, result, i, Size);
            return result;
        }

        /// <summary>
        /// Encodes true as 1 and false as 0 in a single byte.
        /// </summary>
        public static byte[] WriteBoolean(bool B)
        {
            byte[] result = null;
            SBUtils.__Global.SetLength(ref result, 1);
            if (B)
            {
                result[0] = 1;
            }
            else
            {
                result[0] = 0;
            }
            return result;
        }
    }
}
