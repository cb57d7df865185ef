/*
 * Converts a CRL hold-instruction extension between one TElInstructionCode value in FCode and its
 * encoded bytes. SetValue reads a tag-6 identifier from the buffer, compares it with two known
 * identifiers and stores the matching code, falling back to icNone for anything else. GetValue
 * goes the other way and emits tag 6, a one-byte length, then the identifier for the current code.
 * The Code property reads and writes FCode directly, so an assignment is only reflected in the
 * encoding the next time GetValue runs.
 */
using SBConstants;
using SBUtils;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBCRL
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElHoldInstructionCodeCRLExtension : SBX509Ext.TElCustomExtension
	{
		private TElInstructionCode FCode;

		protected internal override void Clear()
		{
			FCode = TElInstructionCode.icNone;
		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_OID_EXT_HOLDINSTRUCTIONCODE;
		}

		/// <summary>
		/// The identifier is fixed: GetOID always returns the same constant and this setter
		/// discards its argument.
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			// The buffer must be longer than 3 bytes, start with 6, and have a length byte that
			// fits in what follows. For example, [6,3,x,y,z] gives num 3 and copies x,y,z; any
			// bytes after num are ignored.
			if (((Value == null) ? 0 : Value.Length) > 3 && Value[0] == 6 && Value[1] <= Value.Length - 2)
			{
				int num = Value[1];
				byte[] oid = null;
				SBUtils.__Global.SetLength(ref oid, num);
				SBUtils.__Global.Move(Value, 2, oid, 0, num);
				if (SBUtils.__Global.CompareContent(oid, __Global.SB_OID_EXT_HIC_CALLISSUER))
				{
					FCode = TElInstructionCode.icCallIssuer;
				}
				else if (SBUtils.__Global.CompareContent(oid, __Global.SB_OID_EXT_HIC_REJECT))
				{
					FCode = TElInstructionCode.icReject;
				}
				else
				{
					FCode = TElInstructionCode.icNone;
				}
			}
			else
			{
				FCode = TElInstructionCode.icNone;
			}
		}

		protected internal override byte[] GetValue()
		{
			if (FCode == TElInstructionCode.icNone)
			{
				// Tag and length are built as single characters and then turned into bytes
				// together with the identifier, so the identifier length must fit in one byte. An
				// icNone value encodes its own identifier rather than nothing.
				string s = "\u0006" + new string((char)(short)__Global.SB_OID_EXT_HIC_NONE.Length(), 1);
				return (byte[])(TBufferTypeConst)(s + (string)__Global.SB_OID_EXT_HIC_NONE);
			}
			if (FCode == TElInstructionCode.icCallIssuer)
			{
				string s2 = "\u0006" + new string((char)(short)__Global.SB_OID_EXT_HIC_CALLISSUER.Length(), 1);
				return (byte[])(TBufferTypeConst)(s2 + (string)__Global.SB_OID_EXT_HIC_CALLISSUER);
			}
			string s3 = "\u0006" + new string((char)(short)__Global.SB_OID_EXT_HIC_REJECT.Length(), 1);
			return (byte[])(TBufferTypeConst)(s3 + (string)__Global.SB_OID_EXT_HIC_REJECT);
		}

		public TElHoldInstructionCodeCRLExtension()
		{
		}

		public TElInstructionCode Code
		{
			get
			{
				return FCode;
			}
			set
			{
				FCode = value;
			}
		}
	}
}
