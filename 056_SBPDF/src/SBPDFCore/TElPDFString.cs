/*
 * Holds a PDF string object whose serialised form in FData depends on FEncoding. Hex encoding
 * writes '<', two hex characters per byte and '>'; the other encodings write a parenthesised
 * literal with escapes. Str reads through rStr and writes through wStr, which also refreshes the
 * parent so an enclosing array re-renders. FOrigStr is only stored and copied here.
 */
using System.Text;

using SBUtils;
using SBConstants;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public partial class TElPDFString : TElPDFObject
    {
        /// <summary>
        /// Controls the layout wStr produces; a new string starts as seBinary.
        /// </summary>
        protected internal TPDFStringEncoding FEncoding;
        protected internal string FOrigStr;

        protected internal void wStr(string v)
        {
            byte[] buf = null;
            int ptr, i;
            byte[] tmp;
            byte[] s = null;
            // Turns the text into bytes first, and every later step works one byte at a time.
            tmp = BytesOfString(v);
            SetLength(ref buf, 128);
            ptr = 0;
            try
            {
                if (FEncoding == TPDFStringEncoding.seHex)
                {
                    AddB(ref buf, ref ptr, (byte)'<');
                    for (i = 0; i <= (tmp != null ? tmp.Length : 0) - 1; i++)
                    {
                        // Each byte is split into its high and low nibble, and each nibble is
                        // looked up in HexChars; for example, byte 0x4A uses entries 4 and 10.
                        AddB(ref buf, ref ptr, (byte)HexChars[tmp[i] >> 4]);
                        AddB(ref buf, ref ptr, (byte)HexChars[tmp[i] & 0xF]);
                    }
                    AddB(ref buf, ref ptr, (byte)'>');
                }
                else
                {
                    AddB(ref buf, ref ptr, (byte)'(');
                    for (i = 0; i <= (tmp != null ? tmp.Length : 0) - 1; i++)
                    {
                        // Resets s for each byte so an escape from the previous byte is never
                        // written again.
                        SetLength(ref s, 0);
                        switch (tmp[i])
                        {
                            // Every literal encoding escapes the control characters that have a
                            // short escape, both parentheses and the backslash. Example: "a(b"
                            // becomes "(a\(b)".
                            case (byte)'\b':
                                s = BytesOfString("\\b");
                                break;
                            case (byte)'\t':
                                s = BytesOfString("\\t");
                                break;
                            case (byte)'\n':
                                s = BytesOfString("\\n");
                                break;
                            case (byte)'\f':
                                s = BytesOfString("\\f");
                                break;
                            case (byte)'\r':
                                s = BytesOfString("\\r");
                                break;
                            case (byte)'(':
                                s = BytesOfString("\\(");
                                break;
                            case (byte)')':
                                s = BytesOfString("\\)");
                                break;
                            case (byte)'\\':
                                s = BytesOfString("\\\\");
                                break;
                            default:
                                // Only sePlain escapes the remaining bytes outside 0x20 to 0x7E,
                                // writing a backslash followed by tooct's bytes. The other literal
                                // encodings, including the default seBinary, copy such bytes
                                // unchanged.
                                if (FEncoding == TPDFStringEncoding.sePlain)
                                {
                                    if (tmp[i] < (byte)' ' || tmp[i] > (byte)'~')
                                    {
                                        AddB(ref buf, ref ptr, (byte)'\\');
                                        s = tooct(tmp[i]);
                                    }
                                    else
                                        AddB(ref buf, ref ptr, tmp[i]);
                                }
                                else
                                    AddB(ref buf, ref ptr, tmp[i]);
                                break;
                        }
                        if (s != null && s.Length > 0)
                        {
                            AddB(ref buf, ref ptr, s);
                            ReleaseArray(ref s);
                        }
                    }
                    AddB(ref buf, ref ptr, (byte)')');
                }
                // NormB trims the buffer to ptr bytes before it becomes FData, and the parent is
                // refreshed only after FData holds the new form.
                FData = NormB(ref buf, ptr);
                if (FParent != null) FParent.Refresh();
            }
            finally
            {
                ReleaseArray(ref tmp);
                ReleaseArray(ref buf);
            }
        }

        protected internal override void SetData(byte[] d)
        {
            base.SetData(d);
            // Runs rStr on the new bytes and discards its result.
            rStr();
        }

        public TElPDFString(TElPDFFile Owner)
            : base(Owner)
        {
            FEncoding = TPDFStringEncoding.seBinary;
            FOrigStr = "";
        }

        public override void Destroy()
        {
            ReleaseString(ref FOrigStr);
            base.Destroy();
        }

        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFString(FFile);
            CopyBaseProps(result);
            ((TElPDFString)result).FEncoding = FEncoding;
            ((TElPDFString)result).FOrigStr = FOrigStr;
            ((TElPDFString)result).Str = Str;
            return result;
        }

        public string Str
        {
            get { return rStr(); }
            set { wStr(value); }
        }

        public string OrigStr
        {
            get { return FOrigStr; }
            set { FOrigStr = value; }
        }

        /// <summary>
        /// Setting Encoding does not rewrite FData; the new encoding applies from the next Str
        /// assignment.
        /// </summary>
        public TPDFStringEncoding Encoding
        {
            get { return FEncoding; }
            set { FEncoding = value; }
        }
    }
}
