/*
 * Serves as the base for bracketed objects and holds the spacing written right after the opening
 * bracket; a new object starts with the owner's NewLine as that spacing.
 */
using SBUtils;
using SBConstants;
using static SBUtils.__Global;

namespace SBPDFCore
{
    public class TElPDFCpxObj : TElPDFObject
    {
        protected internal byte[] sp_before;

        protected internal void SetBefore(byte[] Value)
        {
            sp_before = CloneArray(Value);
        }

        public TElPDFCpxObj(TElPDFFile Owner)
            : base(Owner)
        {
            sp_before = BytesOfString(Owner.NewLine);
        }

        public override void Destroy()
        {
            ReleaseArray(ref sp_before);
            base.Destroy();
        }

        /// <summary>
        /// Setting Before does not call Refresh, so an array shows the new spacing only after its
        /// next rebuild.
        /// </summary>
        public byte[] Before
        {
            get { return sp_before; }
            set { SetBefore(value); }
        }
    }
}
