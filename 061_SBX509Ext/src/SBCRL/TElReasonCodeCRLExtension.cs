/*
 * Maps the CRL entry reason-code extension between a one-byte ASN.1 ENUMERATED value and two
 * settings: a bit-flag Reason and a RemoveFromCRL switch. SetValue decodes the extension body
 * through the inds table, GetValue encodes the current state back into three bytes, and Clear
 * restores the default Reason of 1.
 */
using System.Runtime.InteropServices;
using SBCRL;
using SBUtils;
using SBStrUtils;
using SBPKCS10;
using SBASN1;
using SBX509Ext;

using SBConstants;

namespace SBCRL
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElReasonCodeCRLExtension : TElCustomExtension
	{
		// Extension methods and properties
		
		private int FReason;
		
		private bool FRemoveFromCRL;
		
		// Extension methods and properties implementation
		
		protected internal override void Clear()
		{
			FReason = 1;
			FRemoveFromCRL = false;
		}

		public TElReasonCodeCRLExtension() 
		{

		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_OID_EXT_REASONCODE;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		
		/// <summary>
		/// Indexed by the enumerated reason number; entry n is 1 shifted left by n, so reason 3
		/// becomes 8.
		/// </summary>
		private static readonly int[] inds = new int[] {1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024};
	
		protected internal override void SetValue(byte[] Value)
		{
			// Starts from 1, so input that is too short or not tagged ENUMERATED leaves Reason at
			// 1.
			FReason = 1;
			if (SBUtils.__Global.Length(Value) > 2 && 
				Value[0] == SBASN1.__Global.SB_ASN1_ENUMERATED)
			{
				byte Val;
				// A zero length byte gives reason 0; otherwise only the first content byte is
				// read, e.g. tag, length 1, content 3 gives Val 3 and Reason 8.
				if (Value[1] >= 1)
					Val = Value[2];
				else
					Val = 0;
				if (Val <= 10)
				{
					FReason = inds[Val];
					if (Val == 8)
						FRemoveFromCRL = true;
				}
				else
					FRemoveFromCRL = false;
			}
		}

		protected internal override byte[] GetValue()
		{
			byte[] Result = null;
			char tmp;
			// RemoveFromCRL takes precedence over Reason; otherwise only Reason values 2 to 64 map
			// back to numbers 1 to 6, and anything else, including the default 1, encodes as 0.
			if (FRemoveFromCRL)
				tmp = (char)0x08; // removeFromCRL
			else
			{
				if (FReason == 2)
					tmp = (char)0x01; // keyCompromise
				else if (FReason == 4)
					tmp = (char)0x02; // CACompromise
				else if (FReason == 8)
					tmp = (char)0x03; // affiliationChanged
				else if (FReason == 16)
					tmp = (char)0x04; // superseded
				else if (FReason == 32)
					tmp = (char)0x05; // cessationOfOperation
				else if (FReason == 64)
					tmp = (char)0x06; // certificateHold
				else
					tmp = (char)0x00;
			}
			// The output is three bytes: the ENUMERATED tag, length 1 and the single reason
			// number.
			SBUtils.__Global.SetLength(ref Result, 3);
			Result[0] = SBASN1.__Global.SB_ASN1_ENUMERATED;
			Result[1] = 1;
			Result[2] = (byte)tmp;
			return Result;
		}

		public int Reason
		{
			get
			{
				return FReason;
			}
			set
			{
				FReason = value;
			}
		}

		public bool RemoveFromCRL
		{
			get
			{
				return FRemoveFromCRL;
			}
			set
			{
				FRemoveFromCRL = value;
			}
		}

	}
}
