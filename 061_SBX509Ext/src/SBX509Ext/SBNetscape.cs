/*
 * Holds a certificate extension whose value is a single text string. SetValue parses the raw value
 * into an ASN.1 tree and keeps the string only when the tree has exactly one primitive field
 * tagged IA5, Visible or Printable, raising an error only when parsing fails. GetOID chooses the
 * identifier by the runtime subclass of the instance.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBConstants;
using SBASN1Tree;

namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNetscapeString : TElCustomExtension
	{
		private const byte SB_ASN1_IA5STRING = 22;
		private const byte SB_ASN1_VISIBLESTRING = 26;
		private const byte SB_ASN1_PRINTABLESTRING = 19;

		protected internal string FContent;

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					// If parsing succeeds but the tree has any other shape, FContent is left
					// unchanged and no error is raised.
					if ((Tag.Count == 1) && (!Tag.GetField(0).IsConstrained) && 
						((Tag.GetField(0).TagId == SB_ASN1_IA5STRING) ||
						(Tag.GetField(0).TagId == SB_ASN1_VISIBLESTRING) ||
						(Tag.GetField(0).TagId == SB_ASN1_PRINTABLESTRING))
						)
					{
						// The field's raw content bytes become the stored string through
						// StringOfBytes.
						FContent = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)(Tag.GetField(0))).Content);
					}
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				// The temporary tree is freed whether parsing succeeds or throws. Temp exists
				// because FreeAndNil takes an object by ref, and its result is read back into Tag.
				object Temp = Tag;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Tag = Temp as TElASN1ConstrainedTag;
			}
		}

		protected internal override void Clear()
		{
			base.Clear();
			// The stored string is emptied after the base class clears its own state.
			SBUtils.__Global.SetLength(ref FContent, 0);
		}

		protected internal override byte[] GetOID()
		{
			// Subclasses are tested in order, and a type that matches none of them gets the empty
			// buffer.
			if (this is TElNetscapeBaseURL)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_BASEURL
			else if (this is TElNetscapeRevokeURL)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_REVOKEURL
			else if (this is TElNetscapeCARevokeURL)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_CAREVOKEURL
			else if (this is TElNetscapeRenewalURL)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_RENEWALURL
			else if (this is TElNetscapeCAPolicy)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_CAPOLICY
			else if (this is TElNetscapeServerName)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_SERVERNAME
			else if (this is TElNetscapeComment)
				return SBUtils.__Global.EmptyBuffer; //SB_CERT_EXTENSION_NETSCAPE_COMMENT
			else if (this is TElCommonName)
				return new byte[] { 0x55, 0x04, 0x03 }; //SB_CERT_EXTENSION_COMMON_NAME
			else
				return SBUtils.__Global.EmptyBuffer;  
		}

		public TElNetscapeString() : base()
		{
		}

		/// <summary>
		/// The setter stores the string as given, with no encoding or validation.
		/// </summary>
		public string Content
		{
			get
			{
				return FContent;
			}
			set
			{
				FContent = value;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNetscapeBaseURL : TElNetscapeString
	{
	}
}
