namespace SBSSHUtils
{
    using SBSSHConstants;
    using SBUtils;
    using System;

    public class __Global
    {
        public const int MILLISECONDS_PER_DAY = 0x5265c00;
        public const int SECONDS_PER_DAY = 0x15180;
        internal const string SInvalidSize = "Invalid size";
        internal const int MAX_STRING_SIZE = 0x8000;

        /// <summary>
        /// Writes a 4-byte big-endian length followed by the bytes of S. AddZero reads S[0], so S
        /// must then be non-null and non-empty.
        /// </summary>
        public static byte[] WriteString(byte[] S, bool AddZero = false)
        {
            uint sLength;
            byte[] newS;
            bool releaseS = false;
            // A leading zero keeps a high-bit first byte from reading as negative when the string
            // carries a signed integer.
            if (AddZero && (S[0] >= 0x80))
            {
                newS = SBUtils.__Global.SBConcatArrays((byte) 0, S);
                releaseS = true;
            }
            else
            {
                newS = S;
            }
            // A null S gives just the four-byte zero length.
            sLength = (uint) ((newS != null) ? newS.Length : 0);
            byte[] result = null;
            SBUtils.__Global.SetLength(ref result, (int) (sLength + 4));
            result[0] = (byte) (sLength >> 0x18);
            result[1] = (byte) ((sLength >> 0x10) & 0xff);
            result[2] = (byte) ((sLength >> 8) & 0xff);
            result[3] = (byte) (sLength & 0xff);
            if (sLength > 0)
            {
                SBUtils.__Global.SBMove(newS, 0, result, 4, (int) sLength);
            }
            if (releaseS)
            {
                SBUtils.__Global.ReleaseArray(ref newS);
            }
            return result;
        }

        /// <summary>
        /// Returns false when Size is zero or negative, without reading P.
        /// </summary>
        public static bool ReadBoolean(byte[] P, int Size)
        {
            return ((Size > 0) && (P[0] != 0));
        }

        public static bool ReadBoolean(byte[] P, int AIndex, int Size)
        {
            return ((Size > AIndex) && (P[AIndex] != 0));
        }

        /// <summary>
        /// Each field above its range is clamped to its maximum rather than rejected, e.g. Min 75
        /// becomes 59.
        /// </summary>
        public static DateTime EncodeTime(ushort Hour, ushort Min, ushort Sec, ushort MSec)
        {
            if (Hour > 0x17)
            {
                Hour = 0x17;
            }
            if (Min > 0x3b)
            {
                Min = 0x3b;
            }
            if (Sec > 0x3b)
            {
                Sec = 0x3b;
            }
            if (MSec > 0x3e7)
            {
                MSec = 0x3e7;
            }
            return new DateTime(1, 1, 1, Hour, Min, Sec, MSec, DateTimeKind.Unspecified);
        }

        public static DateTime EncodeDate(ushort Year, ushort Mon, ushort Day)
        {
            return new DateTime(Year, Mon, Day, 0, 0, 0, 0, DateTimeKind.Unspecified);
        }

        public static void DecodeTime(DateTime Time, ref ushort Hour, ref ushort Min, ref ushort Sec, ref ushort MSec)
        {
            Hour = (ushort) Time.Hour;
            Min = (ushort) Time.Minute;
            Sec = (ushort) Time.Second;
            MSec = (ushort) Time.Millisecond;
        }

        /// <summary>
        /// Encodes P as a big-endian multiple-precision integer. Leading zero bytes are dropped,
        /// and a zero byte is added when the top bit is set, e.g. {0x00,0x80} gives length 2 then
        /// {0x00,0x80}.
        /// </summary>
        public static byte[] WriteSSH2MPInt(byte[] P, int Size)
        {
            byte[] result = null;
            int i;
            int j;
            // This two-byte buffer is replaced below, so zero Size still yields a four-byte zero
            // length.
            if (Size == 0)
            {
                SBUtils.__Global.SetLength(ref result, (int) 2);
                result[0] = 0;
                result[1] = 0;
            }
            j = 0;
            while ((Size > 0) && (P[0 + j] == 0))
            {
                j++;
                Size--;
            }
            // The length counts the extra zero byte, which goes right after the four length bytes.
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
            i = (result != null) ? result.Length : 0;
            SBUtils.__Global.SetLength(ref result, i + Size);
            SBUtils.__Global.SBMove(P, j, result, i, Size);
            return result;
        }

        public static byte[] WriteBoolean(bool B)
        {
            byte[] result = null;
            SBUtils.__Global.SetLength(ref result, (int) 1);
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
