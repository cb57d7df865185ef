/*
 * Holds a text value together with the ASN.1 string type it is stored as, and converts it to and
 * from a primitive ASN.1 element with the matching universal tag. Encode picks the tag from
 * Encoding. Decode reads the tag and sets both Value and Encoding, so a decoded object re-encodes
 * with the tag it came with, except for unlisted tags.
 */
namespace SBCMS {
	using System.Text;
	using System.Runtime.InteropServices;
	using SBUtils;
	
	using SBX509;
	using SBASN1;
	using SBASN1Tree;
	using SBConstants;
	using SBCustomCertStorage;
	using SBPKCS7;
	using SBTSPCommon;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElASN1DirectoryString
	{
		protected internal string FValue;
		protected internal TSBASN1DirectoryStringEncoding FEncoding;

		protected internal byte[] Encode()
		{
			byte [] result = null;
			// The tags are the ASN.1 universal numbers: 19 PrintableString, 20 TeletexString, 28
			// UniversalString, 12 UTF8String and 30 BMPString. Tags 28 and 30 both take their
			// bytes from Encoding.Unicode. An encoding that matches no case returns null.
			switch (FEncoding)
			{
				case TSBASN1DirectoryStringEncoding.dsePrintableString :
					result = SBASN1.__Global.WritePrimitive(19, SBUtils.__Global.BytesOfString(FValue));
					break;
				case TSBASN1DirectoryStringEncoding.dseTeletexString :
					result = SBASN1.__Global.WritePrimitive(20, SBUtils.__Global.BytesOfString(FValue));
					break;
				case TSBASN1DirectoryStringEncoding.dseUniversalString :
					result = SBASN1.__Global.WritePrimitive(28, System.Text.Encoding.Unicode.GetBytes(FValue));
					break;
				case TSBASN1DirectoryStringEncoding.dseUTF8String :
					result = SBASN1.__Global.WritePrimitive(12, SBStrUtils.__Global.StrToUTF8(FValue));
					break;
				case 	TSBASN1DirectoryStringEncoding.dseBMPString :
					result = SBASN1.__Global.WritePrimitive(30, System.Text.Encoding.Unicode.GetBytes(FValue));
					break;
			}
			return result;
		}

		protected internal void Decode(byte[] Value)
		{
			int tagid = (int)0;
			byte[] bs = SBASN1Tree.__Global.ASN1ReadSimpleValue(Value, ref tagid);
			// Decoding the text and choosing the encoding are separate steps. Tags 28 and 30 go
			// through Encoding.Unicode, tag 12 goes through UTF-8, and every other tag is read
			// byte by byte.
			if (tagid == 28 || tagid == 30)
				FValue = System.Text.Encoding.Unicode.GetString(bs);
			else if (tagid == 12)
				FValue = SBStrUtils.__Global.UTF8ToStr(bs);
			else
				FValue = SBUtils.__Global.StringOfBytes(bs);

			switch (tagid)
			{
				case 20:
					FEncoding = TSBASN1DirectoryStringEncoding.dseTeletexString;
					break;
				case 28:
					FEncoding = TSBASN1DirectoryStringEncoding.dseUniversalString;
					break;
				case 12:
					FEncoding = TSBASN1DirectoryStringEncoding.dseUTF8String;
					break;
				case 30:
					FEncoding = TSBASN1DirectoryStringEncoding.dseBMPString;
					break;
				// Tag 19 and any unlisted tag land here, so an element read with an unlisted tag
				// such as 22 is later written back as tag 19.
				default:
					FEncoding = TSBASN1DirectoryStringEncoding.dsePrintableString;
					break;
			}
		}

		public TElASN1DirectoryString() : base()
		{
			FEncoding = TSBASN1DirectoryStringEncoding.dsePrintableString;
		}

		public string Value
		{
			get
			{
				return FValue;
			}
			set
			{
				FValue = value;
			}
		}

		public TSBASN1DirectoryStringEncoding Encoding
		{
			get
			{
				return FEncoding;
			}
			set
			{
				FEncoding = value;
			}
		}
	}
}
