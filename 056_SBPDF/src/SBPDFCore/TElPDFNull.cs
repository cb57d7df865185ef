/*
 * Holds a PDF null object, which has no value of its own; a copy keeps only the base properties.
 */
using SBUtils;
using SBConstants;

namespace SBPDFCore
{
    public class TElPDFNull : TElPDFObject
    {
        public override TElPDFObject CreateCopy()
        {
            TElPDFObject result = new TElPDFNull(FFile);
            CopyBaseProps(result);
            return result;
        }

        public TElPDFNull(TElPDFFile Owner)
            : base(Owner)
        {
        }
    }
}
