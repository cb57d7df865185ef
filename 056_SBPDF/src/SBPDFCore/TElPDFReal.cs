/*
 * Holds a PDF number that keeps its text in FData and converts it on demand. RealValue parses the
 * text as a double with '.' as the decimal separator, IntValue rounds that double, and the setters
 * write new text and refresh the parent. IsInt checks whether the text looks like an integer, and
 * CreateCopy uses that check to choose between integer and real text.
 */
using System;
using System.Globalization;

using SBUtils;
using SBConstants;
using SBStrUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public class TElPDFReal : TElPDFObject
    {
        protected internal double rReal()
        {
            // A fresh NumberFormatInfo with an explicit '.' makes parsing independent of the
            // current culture, and because its group separator is ',', "1,000" reads as 1000. Text
            // that fails to parse reads as 0, so RealValue cannot tell "0" from bad text;
            // SetData's ftypeerr records that failure instead.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            double v;
            if (!Double.TryParse(StringOfBytes(FData), NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent, nfi, out v))
                v = 0;
            return v;
        }

        protected internal void wReal(double v)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // The "{0}" format uses the default general format, so whole doubles come out without
            // a decimal point (3.0 becomes "3") and very large or very small values can use
            // exponent notation.
            FData = BytesOfString(String.Format(nfi, "{0}", v));
            if (FParent != null) FParent.Refresh();
        }

        protected internal Int64 e2i()
        {
            // Goes through the double first, so integers beyond a double's exact range lose
            // precision before CorrectRound.
            return CorrectRound(RealValue);
        }

        protected internal void i2e(Int64 v)
        {
            // Writes plain digits from IntToStr, with no decimal point.
            FData = BytesOfString(SBStrUtils.__Global.IntToStr(v));
            if (FParent != null) FParent.Refresh();
        }

        protected internal override void SetData(byte[] d)
        {
            base.SetData(d);
            double tmp;
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // Sets ftypeerr using the same parse rules as rReal.
            ftypeerr = !Double.TryParse(StringOfBytes(d), NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent, nfi, out tmp);
        }

        protected internal bool fIsInt()
        {
            int i;
            int cnt;
            bool sgn;
            bool result = false;
            sgn = false;
            i = 0;
            // The first loop skips spacing and accepts at most one sign anywhere among it; a
            // second sign means the text is not an integer.
            while (i < (FData != null ? FData.Length : 0))
            {
                if (cndSps(FData[i]))
                {
                    i++;
                    continue;
                }

                if ((FData[i] == '+') || (FData[i] == '-'))
                {
                    if (sgn)
                        return result;

                    sgn = true;
                    i++;
                    continue;
                }

                break;
            }
            cnt = 0;
            while (i < (FData != null ? FData.Length : 0) && isdigit(FData[i]))
            {
                cnt++;
                i++;
            }
            while (i < (FData != null ? FData.Length : 0) && cndSps(FData[i]))
                i++;
            // After the digits only trailing spacing may follow. The check also fails when there
            // are no digits or more than 20 digits. Example: " -42 " passes, while "4.5" stops at
            // '.' and fails.
            if (i < (FData != null ? FData.Length : 0) || cnt <= 0 || cnt > 20)
                return result;

            // Ten-digit text is checked with Convert.ToInt32, so "2147483647" counts as an integer
            // but "2147483648" does not. Other lengths from 1 to 20 digits are accepted without a
            // range check.
            if (cnt == 10)
            {
                try
                {
                    Convert.ToInt32(StringOfBytes(FData));
                    result = true;
                }
                catch (Exception E)
                {
                    if (DefaultExceptionHandler(E))
                        throw;
                    result = false;
                }
            }
            else
                result = true;
            return result;
        }

        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFReal(FFile);
            CopyBaseProps(result);
            // Integer-looking text is copied through IntValue, so the copy gets plain digits
            // rather than double formatting.
            if (fIsInt())
                ((TElPDFReal)result).IntValue = IntValue;
            else
                ((TElPDFReal)result).RealValue = RealValue;
            return result;
        }

        public double RealValue
        {
            get { return rReal(); }
            set { wReal(value); }
        }

        public Int64 IntValue
        {
            get { return e2i(); }
            set { i2e(value); }
        }

        public bool IsInt
        {
            get { return fIsInt(); }
        }

        public TElPDFReal(TElPDFFile Owner)
            : base(Owner)
        {
        }
    }
}
