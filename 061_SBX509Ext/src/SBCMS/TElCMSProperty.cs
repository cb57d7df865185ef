/*
 * Holds a CMS property's state: inclusion and signing flags, a recalculation flag and a stored
 * byte value. GetObjectID and GetValue are virtual and return empty arrays here, while SetValue
 * stores into the field that RawValue exposes and Destroy releases.
 */
using SBX509;
using SBUtils;
using SBConstants;

using SBPKCS7Utils;

namespace SBCMS
{
	#region TElCMSProperty

	public class TElCMSProperty : TSBDisposableBase
	{
		protected internal bool FIncluded;
		protected internal bool FSigned;
		protected internal byte[] FValue;
		protected internal bool FRecalculateValue;

		protected internal virtual byte[] GetObjectID()
		{
			return SBUtils.__Global.EmptyArray();
		}

		protected internal virtual byte[] GetValue()
		{
			return SBUtils.__Global.EmptyArray();
		}

		protected internal virtual void SetValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		public TElCMSProperty()
		{
			FIncluded = false;
			FSigned = false;
			// Recalculation starts enabled, while inclusion and signing start off.
			FRecalculateValue = true;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FValue);
			base.Destroy();
		}

		public bool Included
		{
			get
			{
				return FIncluded;
			}
			set
			{
				FIncluded = value;
			}
		}

		public bool Signed
		{
			get
			{
				return FSigned;
			}
			set
			{
				FSigned = value;
			}
		}

		public bool RecalculateValue
		{
			get
			{
				return FRecalculateValue;
			}
			set
			{
				FRecalculateValue = value;
			}
		}

		public byte[] RawValue
		{
			get
			{
				// Returns the stored field directly, not GetValue's result, which is always empty
				// in this class.
				return FValue;
			}
		}
	}

	#endregion

}
