/*
 * Formatting helpers for FTP listings: a byte whitespace test, a date-time rendered as a run of
 * digits, and Unix mode bits rendered as an ls-style "rwx" string or a four-digit octal string.
 * The rwx form builds its nine permission letters from three calls to the per-triplet helper, then
 * prefixes a type letter.
 */
using System;
using System.Net.Sockets;
namespace SBFTPSCommon
{
    public class __Global
    {
        /// <summary>
        /// Only CR, LF, tab and space count; other control bytes and non-ASCII bytes return false.
        /// </summary>
        public static bool IsWhitespace(byte b)
        {
            return (b == '\r' || b == '\n' || b == '\t' || b == ' ');
        }
        
        /// <summary>
        /// Output is the year followed by month, day, hour, minute and second, each padded with
        /// leading zeros to two digits, with no separators; a month of 3 adds "03". The year itself
        /// is not padded.
        /// </summary>
        public static string DateTimeToFTPTimeVal(DateTime DateTime)
        {
            string result;
            string S;
            result = SBStrUtils.__Global.IntToStr(DateTime.Year);
            
            S = SBStrUtils.__Global.IntToStr(DateTime.Month);
            while (SBUtils.__Global.Length(S) < 2)
                S = "0" + S;
            
            result += S;
            S = SBStrUtils.__Global.IntToStr(DateTime.Day);
            while (SBUtils.__Global.Length(S) < 2)
                S = "0" + S;
            
            result += S;
            S = SBStrUtils.__Global.IntToStr(DateTime.Hour);
            while (SBUtils.__Global.Length(S) < 2)
                S = "0" + S;
            
            result += S;
            S = SBStrUtils.__Global.IntToStr(DateTime.Minute);
            while (SBUtils.__Global.Length(S) < 2)
                S = "0" + S;
            
            result += S;
            S = SBStrUtils.__Global.IntToStr(DateTime.Second);
            while (SBUtils.__Global.Length(S) < 2)
                S = "0" + S;
            
            return result + S;
        }
        
        public static string UnixPermissionsToStringRwx(uint Permissions)
        {
            string result;
            // Each shift brings one triplet into the low three bits, which is all the helper
            // reads; for mode 0x41ED (octal 40755) this gives "rwxr-xr-x" before the type letter
            // is added.
            result = UnixPermissionFor3Bits(Permissions >> 6) + UnixPermissionFor3Bits(Permissions >> 3) + UnixPermissionFor3Bits(Permissions);
            // The file type bits (mask octal 170000) give a leading "d" for a directory (octal
            // 040000) and "-" otherwise; bit 9 is the sticky bit, not the type.
            if ((int)(Permissions & (uint)0xF000) == 0x4000)
                result = "d" + result;
            else
                result = "-" + result;
            
            return result;
        }
        
        /// <summary>
        /// Four octal digits, most significant first: bits 9-11 (setuid, setgid, sticky), then
        /// owner, group and others, so 0x41ED gives "0755". Bits above 11, including the file type,
        /// are dropped.
        /// </summary>
        public static string UnixPermissionsToStringOct(uint Permissions)
        {
            string result;
            byte[] s = null;
            SBUtils.__Global.SetLength(ref s, 4);
            s[0] = (byte)((int)'0' + (int)((Permissions >> 9) & (uint)7));
            s[1] = (byte)((int)'0' + (int)((Permissions >> 6) & (uint)7));
            s[2] = (byte)((int)'0' + (int)((Permissions >> 3) & (uint)7));
            s[3] = (byte)((int)'0' + (int)((Permissions) & (uint)7));
            result = SBUtils.__Global.StringOfBytes(s);
            return result;
        }
        
        /// <summary>
        /// Reads only bits 2, 1 and 0 of its argument, so callers may pass a shifted value without
        /// masking it.
        /// </summary>
        internal static string UnixPermissionFor3Bits(uint Permission)
        {
            string result;
            if ((int)(Permission & (uint)4) != 0)
                result = "r";
            else
                result = "-";
            
            if ((int)(Permission & (uint)2) != 0)
                result += "w";
            else
                result += "-";
            
            if ((int)(Permission & (uint)1) != 0)
                result += "x";
            else
                result += "-";
            
            return result;
        }
    }
    
    public class Unit : __Global
    {
    }
}
