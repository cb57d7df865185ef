/*
 * Holds the delta CRL indicator as one int, Number, read from and written as an ASN.1 INTEGER (tag
 * 2) with a one-byte length; the OID is fixed and SetOID does nothing.
 */
namespace SBCRL
{
	public class TElDeltaCRLIndicatorCRLExtension : SBX509Ext.TElCustomExtension
	{
		private int FNumber;

		protected internal override void Clear()
		{
			FNumber = 0;
		}

		protected internal override byte[] GetOID()
		{
			return __Global.SB_OID_EXT_DELTACRLINDICATOR;
		}

		protected internal override void SetOID(byte[] Value)
		{
			// ignored
		}

		/// <summary>
		/// Leaves Number unchanged on null input, under two bytes, a tag other than 2, or a length
		/// running past the end; a zero length gives 0, and content FF FF FF FF gives -1.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			if ((Value == null) || (Value.Length < 2) || (Value[0] != 2))
				return;
			int len = Value[1];
			if (len > Value.Length - 2)
				return;
			byte[] tmp = null;
			SBUtils.__Global.SetLength(ref tmp, len);
			SBUtils.__Global.Move(Value, 2, tmp, 0, len);
			FNumber = 0;
			int shift = 0;
			int count = (tmp != null) ? tmp.Length : 0;
			// Builds the number big-endian from the content bytes, so 01 00 gives 256; of contents
			// longer than 4 bytes only the low four are read.
			for (int i = count; (i >= 1) && (shift < 32); i--)
			{
				FNumber |= tmp[i - 1] << shift;
				shift += 8;
			}
		}

		/// <summary>
		/// Always writes four content bytes, so Number 256 gives 02 04 00 00 01 00.
		/// </summary>
		protected internal override byte[] GetValue()
		{
			byte[] result = null;
			SBUtils.__Global.SetLength(ref result, 6);
			result[0] = 2;
			result[1] = 4;
			result[2] = (byte)(FNumber >> 24);
			result[3] = (byte)((FNumber >> 16) & 255);
			result[4] = (byte)((FNumber >> 8) & 255);
			result[5] = (byte)(FNumber & 255);
			return result;
		}

		public TElDeltaCRLIndicatorCRLExtension()
		{
		}

		public int Number
		{
			get { return FNumber; }
			set { FNumber = value; }
		}
	}
}
