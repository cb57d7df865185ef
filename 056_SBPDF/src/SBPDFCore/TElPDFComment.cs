/*
 * Holds a PDF comment stored as '%', then its text, then the file's end-of-line bytes. Reading
 * strips only the leading '%', so the line ending stays in the returned value.
 */
using SBUtils;
using SBConstants;
using SBStrUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public class TElPDFComment : TElPDFObject
    {
        protected internal byte[] rCmt()
        {
            byte[] result = null;
            SetLength(ref result, 0);
            // ftypeerr stays true unless the data is non-empty and begins with '%'; both failure
            // cases return an empty array.
            ftypeerr = true;
            if ((FData != null ? FData.Length : 0) < 1)
                return result;

            if (FData[0] != '%')
                return result;

            result = SBUtils.__Global.Copy(FData, 1, (FData != null ? FData.Length : 0) - 1);
            ftypeerr = false;
            return result;
        }

        protected internal void wCmt(byte[] v)
        {
            // Example: setting "abc" when the end-of-line is CR LF yields FData "%abc\r\n", and
            // Comment then returns "abc\r\n".
            SetLength(ref FData, 1 + (v != null ? v.Length : 0) + (FFile.pdf_eol() != null ? FFile.pdf_eol().Length : 0));
            FData[0] = (byte)'%';
            ArrCpy(v, 0, FData, 1, (v != null ? v.Length : 0));
            ArrCpy(FFile.pdf_eol(), 0, FData, 1 + (v != null ? v.Length : 0), (FFile.pdf_eol() != null ? FFile.pdf_eol().Length : 0));
        }

        protected internal override void SetData(byte[] d)
        {
            // Calls rCmt only to update ftypeerr for the new bytes; its result is discarded.
            base.SetData(d);
            rCmt();
        }

        public TElPDFComment(TElPDFFile Owner)
            : base(Owner)
        {
            SetLength(ref sp_after, 0);
        }

        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFComment(FFile);
            CopyBaseProps(result);
            // Copies the raw bytes when they exist. With null data the copy goes through the
            // Comment property, which writes a lone '%' followed by the line ending.
            if (FData != null)
                ((TElPDFComment)result).SetData(Copy(FData, 0, FData.Length));
            else
                ((TElPDFComment)result).Comment = Comment;
            return result;
        }

        public byte[] Comment
        {
            get { return rCmt(); }
            set { wCmt(value); }
        }
    }
}
