/*
 * Holds a PDF boolean whose value exists only as text in FData. Reading compares the bytes with
 * "true", so any other content, including empty data, reads as false.
 */
using SBUtils;
using SBConstants;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public class TElPDFBoolean : TElPDFObject
    {
        protected internal bool rBool()
        {
            return ArrCmp(FData, BytesOfString("true"));
        }

        protected internal void wBool(bool v)
        {
            // Writes the BooleanStrings entry at index 1 for true or index 0 for false, then lets
            // the parent re-render.
            FData = BytesOfString(BooleanStrings[v ? 1 : 0]);
            if (FParent != null) FParent.Refresh();
        }

        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFBoolean(FFile);
            CopyBaseProps(result);
            ((TElPDFBoolean)result).Bool = Bool;
            return result;
        }

        public bool Bool
        {
            get { return rBool(); }
            set { wBool(value); }
        }

        public TElPDFBoolean(TElPDFFile Owner) : base(Owner)
        {
        }
    }
}
