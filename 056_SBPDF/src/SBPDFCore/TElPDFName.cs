/*
 * Holds a PDF name stored with its leading '/' in FData. The getter decodes it, and the setter
 * re-encodes through FormatName and refreshes the parent.
 */
using SBUtils;
using SBConstants;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public class TElPDFName : TElPDFObject
    {
        protected internal string rName()
        {
            byte[] buf = null;
            int ptr, i, c;
            string result = "";
            ftypeerr = true;
            // Data shorter than two bytes, or not starting with '/', reads as an empty string and
            // leaves ftypeerr true.
            if ((FData != null ? FData.Length : 0) < 2)
                return result;

            if (FData[0] != '/')
                return result;
            ptr = 0;
            i = 1;
            SetLength(ref buf, 16);
            try
            {
                while (i < (FData != null ? FData.Length : 0))
                {
                    // A byte whose PDFCharProps entry has either of the two low bits set ends
                    // decoding with an empty result and ftypeerr still true.
                    if ((PDFCharProps[FData[i]] & 3) != 0)
                        return result;

                    if (FData[i] == '#')
                    {
                        if (i + 2 > (FData != null ? FData.Length : 0))
                            return result;

                        // The two bytes after '#' are parsed as "$" followed by those two digits,
                        // and -1 marks a bad pair. For example, "/A#20B" yields three decoded
                        // bytes: 'A', the byte parsed from "20", and 'B'. The index then skips
                        // both digits and takes the usual step.
                        c = SBStrUtils.__Global.StrToIntDef("$" + StringOfBytes(SBUtils.__Global.Copy(FData, i + 1, 2)), -1);
                        if (c < 0)
                            return result;
                        AddB(ref buf, ref ptr, (byte)c);
                        i += 2;
                    }
                    else
                        AddB(ref buf, ref ptr, FData[i]);
                    i++;
                }
                // NormB trims the buffer to the ptr bytes written before the conversion to a
                // string.
                result = StringOfBytes(NormB(ref buf, ptr));
                ftypeerr = false;
            }
            finally
            {
                ReleaseArray(ref buf);
            }
            return result;
        }

        protected internal void wName(string v)
        {
            FData = BytesOfString("/" + FormatName(v));
            if (FParent != null) FParent.Refresh();
        }

        protected internal override void SetData(byte[] d)
        {
            base.SetData(d);
            // Decodes once to set ftypeerr for the new bytes; the decoded name is discarded.
            rName();
        }

        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFName(FFile);
            CopyBaseProps(result);
            ((TElPDFName)result).Name = Name;
            return result;
        }

        public string Name
        {
            get { return rName(); }
            set { wName(value); }
        }

        public TElPDFName(TElPDFFile Owner)
            : base(Owner)
        {
        }
    }
}
