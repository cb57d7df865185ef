/*
 * Decodes a Netscape certificate-type extension into the integer flag set held in FCertType.
 * SetValue first hands the raw bytes to the base class, then parses them as ASN.1 and requires
 * exactly one bit-string field. It reads the byte after the bit string's leading unused-bits byte
 * and maps its bits to flags in reversed order. Clear resets the flags to zero.
 */
using SBASN1Tree;
using SBUtils;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNetscapeCertTypeExtension : TElCustomExtension
	{
		/// <summary>
		/// Bit flags from 0x01 to 0x40. SetValue ORs into this value instead of replacing it, so
		/// flags already set remain set.
		/// </summary>
		protected internal int FCertType;

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag tElASN1ConstrainedTag = new TElASN1ConstrainedTag();
			try
			{
				if (!tElASN1ConstrainedTag.LoadFromBuffer(Value))
				{
					RaiseInvalidExtensionError();
					return;
				}
				// The content must be a single field whose tag is 3, the ASN.1 bit string type.
				if (tElASN1ConstrainedTag.Count != 1 || !tElASN1ConstrainedTag.GetField(0).CheckType((byte)3, false))
				{
					RaiseInvalidExtensionError();
					return;
				}
				byte[] bits = (tElASN1ConstrainedTag.GetField(0) as TElASN1SimpleTag).Content;
				// Byte 0 of a bit string holds the unused-bit count, so the flags come from byte
				// 1. Content shorter than 2 bytes yields 0, which sets no flags.
				byte content = ((((bits == null) ? 0 : bits.Length) > 1) ? bits[1] : ((byte)0));
				// The mapping is reversed: 0x80 becomes 1, 0x40 becomes 2, 0x20 becomes 4 and 0x10
				// becomes 8. For example, a flag byte of 0xA0 adds 1|4, which is 5.
				if ((content & 0x80) == 128)
				{
					CertType |= 1;
				}
				if ((content & 0x40) == 64)
				{
					CertType |= 2;
				}
				if ((content & 0x20) == 32)
				{
					CertType |= 4;
				}
				if ((content & 0x10) == 16)
				{
					CertType |= 8;
				}
				// Bit 0x08 is skipped, so the lowest three bits map to 0x10, 0x20 and 0x40.
				if ((content & 4) == 4)
				{
					CertType |= 0x10;
				}
				if ((content & 2) == 2)
				{
					CertType |= 0x20;
				}
				if ((content & 1) == 1)
				{
					CertType |= 0x40;
				}
			}
			finally
			{
				// The parsed tree is freed on every path, including the early returns after an
				// invalid-extension error.
				object tag = tElASN1ConstrainedTag;
				SBUtils.__Global.FreeAndNil(ref tag);
				tElASN1ConstrainedTag = tag as TElASN1ConstrainedTag;
			}
		}

		protected internal override void Clear()
		{
			base.Clear();
			FCertType = 0;
		}

		public TElNetscapeCertTypeExtension()
		{
		}

		public int CertType
		{
			get
			{
				return FCertType;
			}
			set
			{
				FCertType = value;
			}
		}
	}
}
