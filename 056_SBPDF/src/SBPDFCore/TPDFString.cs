using System;
using System.Collections.Generic;
using System.Text;
using SBUtils;
using SBConstants;

namespace SBPDFCore
{
	/// <summary>
	/// Contains a Pdf string object and provides methods for Pdf string analysis.
	/// </summary>
	public partial class TElPDFString
	{
#if KEPT_OUT_REPEAT // members also in TElPDFString.cs, built there
		protected internal TPDFStringEncoding FEncoding;
#endif

        protected internal string rStr()
        {
            int i, k, l, n;
            byte[] a = null;
            int b;
            string result = null;
            SBUtils.__Global.SetLength(ref result, 0);
            // ftypeerr is set up front and cleared only when a literal or hex form parses fully,
            // so every early return reports a type error.
            ftypeerr = true;
            if ((FData != null ? FData.Length : 0) < 2) return result;
            n = 0;
            i = 1;
            SBUtils.__Global.SetLength(ref a, 128);
            b = 0;
            if (FData[0] == 0x28)
            {
                while (i < FData.Length)
                {
                    if (FData[i] == 0x29)
                    {
                        // An unbalanced closing parenthesis ends the literal; balanced inner pairs
                        // are kept as text, e.g. "(a(b)c)" reads as "a(b)c".
                        if (n < 1) break;
                        n--;
                        __Global.AddB(ref a, ref b, FData[i]);
                    }
                    else
                        if (FData[i] == 0x28)
                        {
                            n++;
                            __Global.AddB(ref a, ref b, FData[i]);
                        }
                        else
                            if (FData[i] == 0x5C)
                            {
                                // A trailing backslash with nothing after it leaves the value
                                // malformed, so the method returns an empty string and ftypeerr
                                // stays true.
                                if (i + 1 >= FData.Length) return result;
                                i++;
                                switch (FData[i])
                                {
                                    case 0x6E:
                                        __Global.AddB(ref a, ref b, 0x0A);
                                        break;
                                    case 0x72:
                                        __Global.AddB(ref a, ref b, 0x0D);
                                        break;
                                    case 0x74:
                                        __Global.AddB(ref a, ref b, 0x09);
                                        break;
                                    case 0x62:
                                        __Global.AddB(ref a, ref b, 0x08);
                                        break;
                                    case 0x66:
                                        __Global.AddB(ref a, ref b, 0x0C);
                                        break;
                                    case 0x0D:
                                    case 0x0A:
                                        // A backslash before an end of line is a line continuation
                                        // and adds nothing; a CR LF pair counts as one break, so
                                        // the LF is skipped too.
                                        if (i + 1 < FData.Length && FData[i] == 0x0D && FData[i + 1] == 0x0A) i++;
                                        break;
                                    default:
                                        if (__Global.isoct(FData[i]))
                                        {
                                            l = 3;
                                            k = 0;
                                            while (i < FData.Length && __Global.isdigit(FData[i]) && l > 0)
                                            {
                                                // Each octal escape takes at most three digits; the
                                                // cast to byte keeps only the low 8 bits, so "\777"
                                                // (511) yields 0xFF.
                                                k = (k << 3) + FData[i] - 0x30;
                                                i++;
                                                l--;
                                            }
                                            __Global.AddB(ref a, ref b, (byte)k);
                                            // The digit loop leaves i on the first byte after the
                                            // escape, and the outer loop's i++ would skip it, so
                                            // step back one.
                                            i--;
                                        }
                                        else
                                            __Global.AddB(ref a, ref b, FData[i]);
                                        break;
                                }
                            }
                            else
                                __Global.AddB(ref a, ref b, FData[i]);
                    i++;
                }
                // The loop must stop on the matching ')' and not on the end of the data; otherwise
                // the literal is unterminated and an empty string is returned.
                if (i >= FData.Length || FData[i] != 0x29) return result;
                ftypeerr = false;
            }
            else
                if (FData[0] == 0x3C)
                {
                    // "<<" opens a dictionary and not a hex string, so it is rejected here.
                    if (FData[1] == 0x3C) return result;
                    l = 1;
                    k = 0;
                    // Digits are paired high nibble then low nibble; l is 1 when waiting for a
                    // high digit and 0 when half a byte is pending.
                    while (i < FData.Length && __Global.ishex(FData[i]))
                    {
                        if (l == 1)
                        {
                            k = Convert.ToInt32(new string((char)FData[i], 1), 16);
                            l--;
                        }
                        else
                        {
                            k = (k << 4) + Convert.ToInt32(new string((char)FData[i], 1), 16);
                            __Global.AddB(ref a, ref b, (byte)k);
                            l++;
                        }
                        i++;
                    }
                    if (i >= FData.Length || FData[i] != 0x3E) return result;
                    // An odd digit count leaves a pending high nibble, padded with zero: "<ABC>"
                    // reads as 0xAB, 0xC0.
                    if (l != 1)
                    {
                        k <<= 4;
                        __Global.AddB(ref a, ref b, (byte)k);
                    }
                    // Reading a hex form switches the encoding so a later write keeps the
                    // hexadecimal form; a literal form leaves the encoding unchanged.
                    FEncoding = TPDFStringEncoding.seHexadecimal;
                    ftypeerr = false;
                }
                else
                    return result;
            return __Global.Arr2Str(__Global.NormB(ref a, b));
        }

#if KEPT_OUT_REPEAT // members also in TElPDFString.cs, built there
        /// <summary>
        /// Rebuilds FData from v in the current encoding: hexadecimal as &lt;..&gt;, any other
        /// encoding as a (..) literal.
        /// </summary>
        protected internal void wStr(string v)
        {
            byte[] a = null;
            int b;
            string str;
            int i;
            byte[] d = SBUtils.__Global.BytesOfString(v);
            SBUtils.__Global.SetLength(ref a, 128);
            b = 0;
            if (FEncoding == TPDFStringEncoding.seHexadecimal)
            {
                __Global.AddB(ref a, ref b, 0x3C);
                int tmp1 = (d != null ? d.Length : 0);
                for (i = 1; i <= tmp1; i++)
                {
                    // Each byte becomes two hex digits with a leading zero when needed, e.g. 10
                    // becomes "0a".
                    str = Convert.ToString(d[i - 1], 16);
                    while (str.Length < 2)
                        str = "0" + str;
                    if (str[0] == ' ') str = '0' + str.Remove(0, 1);
                    __Global.AddB(ref a, ref b, (byte)str[0]);
                    __Global.AddB(ref a, ref b, (byte)str[1]);
                }
                __Global.AddB(ref a, ref b, 0x3E);
            }
            else
            {
                __Global.AddB(ref a, ref b, 0x28);
                // A null value gives -1 here, so the loop does not run and "()" is written.
                int tmp = ((v != null ? v.Length : 0) - 1);
                for (i = 0; i <= tmp; i++)
                    switch (v[i])
                    {
                        case (char)0x0A:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\n"));
                            break;
                        case (char)0x0D:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\r"));
                            break;
                        case (char)0x09:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\t"));
                            break;
                        case (char)0x08:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\b"));
                            break;
                        case (char)0x0C:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\f"));
                            break;
                        // Parentheses and backslash are always escaped so that reading back does
                        // not treat them as delimiters or escapes.
                        case (char)0x28:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\("));
                            break;
                        case (char)0x29:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\)"));
                            break;
                        case (char)0x5C:
                            __Global.AddB(ref a, ref b, __Global.Str2Arr("\\\\"));
                            break;
                        default:
                            // Octal encoding writes printable ASCII (0x20 to 0x7E) as is and every
                            // other character as a backslash plus its octal code; other encodings
                            // copy the character directly.
                            if (FEncoding == TPDFStringEncoding.seOctal)
                            {
                                if (v[i] >= (char)0x20 && v[i] <= (char)0x7E)
                                    __Global.AddB(ref a, ref b, __Global.Str2Arr(new string(v[i], 1)));
                                else
                                {
                                    __Global.AddB(ref a, ref b, 0x5C);
                                    __Global.AddB(ref a, ref b, __Global.tooct(__Global.Str2Arr(new string(v[i], 1))[0]));
                                }
                            }
                            else
                                __Global.AddB(ref a, ref b, __Global.Str2Arr(new string(v[i], 1)));
                            break;
                    }
                __Global.AddB(ref a, ref b, 0x29);
            }
            FData = __Global.NormB(ref a, b);
            if (FParent != null) FParent.Refresh();
        }

        /// <summary>
        /// Assigns a TPDFString object the specified value.
        /// Updates the TPDFString.Str property.
        /// </summary>
        /// <param name="d">A byte array containing a Pdf string object</param>
        protected internal override void setData(byte[] d)
        {
            base.setData(d);
            // Parsing right away sets ftypeerr and, for hex data, FEncoding to match the new
            // bytes.
            rStr();
        }

        public TPDFString(TPDFFile Owner)
            : base(Owner)
        {
            FEncoding = TPDFStringEncoding.seBinary;
        }

        /// <summary>
        /// The value of the Pdf string object.
        /// </summary>
        public string Str
        {
            // Parsed again on each read, so the result always follows the current FData.
            get { return rStr(); }
            set { wStr(value); }
        }

        /// <summary>
        /// Contains the encoding of this Pdf string instance.
        /// </summary>
        public TPDFStringEncoding Encoding
        {
            get { return FEncoding; }
            // Changing the encoding does not rewrite FData; it affects only the next assignment to
            // Str.
            set { FEncoding = value; }
        }
#endif

	}
}
