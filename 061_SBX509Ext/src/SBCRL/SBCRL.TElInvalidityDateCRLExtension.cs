/*
 * Holds an invalidity date as a DateTime, read from and written as an ASN.1 GeneralizedTime (tag
 * 0x18) with a one-byte length; the OID is fixed.
 */
using System;

namespace SBCRL
{
	public class TElInvalidityDateCRLExtension : SBX509Ext.TElCustomExtension
	{
		private DateTime FDate;

		protected internal override void Clear()
		{
			FDate = DateTime.FromOADate(0d);
		}

		protected internal override byte[] GetOID()
		{
			return __Global.SB_OID_EXT_INVALIDITYDATE;
		}

		protected internal override void SetOID(byte[] Value)
		{
			// ignored
		}

		/// <summary>
		/// Input that is null, four bytes or fewer, not tagged 0x18, or declaring more content than
		/// it holds sets DateTime.MinValue, which differs from the OLE Automation zero date that
		/// Clear sets.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			byte[] tmp = null;
			int c;
			if ((Value != null) && (Value.Length > 3) && (Value[0] == 0x18) && (Value[1] <= Value.Length - 2))
			{
				c = Value[1];
				SBUtils.__Global.SetLength(ref tmp, c);
				SBUtils.__Global.Move(Value, 2, tmp, 0, c);
				FDate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(tmp));
			}
			else
				FDate = DateTime.MinValue;
		}

		protected internal override byte[] GetValue()
		{
			string str = SBUtils.__Global.DateTimeToGeneralizedTime(FDate);
			return SBASN1.__Global.WriteStringPrimitive((byte)0x18, str);
		}

		public TElInvalidityDateCRLExtension()
		{
		}

		public DateTime InvalidityDate
		{
			get { return FDate; }
			set { FDate = value; }
		}
	}
}
