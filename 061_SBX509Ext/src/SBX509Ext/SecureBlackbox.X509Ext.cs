/*
 * Models the key-usage certificate extension as nine boolean flags. SetValue decodes the encoded
 * extension value into the flags, Clear resets all of them, and the public properties read and
 * write them directly. The OID is fixed, and SetOID ignores its input.
 */
using System;
using SBUtils;
using SBConstants;
using SBStrUtils;
using SBRDN;
using SBX509;
using SBASN1;
using SBASN1Tree;

namespace SBX509Ext
{
	/* TElKeyUsageExtension */
	public partial class TElKeyUsageExtension : TElCustomExtension
	{
		protected internal bool FDigitalSignature;
		protected internal bool FNonRepudiation;
		protected internal bool FKeyEncipherment;
		protected internal bool FDataEncipherment;
		protected internal bool FKeyAgreement;
		protected internal bool FKeyCertSign;
		protected internal bool FCRLSign;
		protected internal bool FEncipherOnly;
		protected internal bool FDecipherOnly;
		
		protected internal override void Clear()
		{
			FDigitalSignature = false;
			FNonRepudiation = false;
			FKeyEncipherment = false;
			FDataEncipherment = false;
			FKeyAgreement = false;
			FKeyCertSign = false;
			FCRLSign = false;
			FEncipherOnly = false;
			FDecipherOnly = false;
		}
		
		/// <summary>
		/// Returns a constant encoded OID, and since SetOID does nothing it cannot be changed.
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return (byte[])(TBufferTypeConst)"U\x1D\x0F";
		}
		
		protected internal override void SetOID(byte[] Value)
		{
			//NOT SUPPORTED (ReadOnly)!
		}
		
		/// <summary>
		/// The base class stores the raw value first. The value must then parse to exactly one BIT
		/// STRING (tag 3), otherwise RaiseInvalidExtensionError is called.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag ASN1 = new TElASN1ConstrainedTag();
			try
			{
				if (ASN1.LoadFromBuffer(Value))
				{
					if (ASN1.Count == 1 && ASN1.GetField(0).CheckType(3, false))
					{
						byte[] Content = ((ASN1.GetField(0) as TElASN1SimpleTag).Content);
						byte[] buffer = Content;
						int length = buffer != null ? (int)((Array)buffer).Length : 0;
						// Content[0] is skipped, since in a DER BIT STRING it counts unused bits.
						// Content[1] holds the first eight flags from its high bit down. For
						// example, Content {1, 0x06} sets KeyCertSign (4) and CRLSign (2) and
						// clears the other six from that byte.
						if (length >= 2)
						{
							FDigitalSignature = ((Content[1] & 128) == 128);
							FNonRepudiation = ((Content[1] & 64) == 64);
							FKeyEncipherment = ((Content[1] & 32) == 32);
							FDataEncipherment = ((Content[1] & 16) == 16);
							FKeyAgreement = ((Content[1] & 8) == 8);
							FKeyCertSign = ((Content[1] & 4) == 4);
							FCRLSign = ((Content[1] & 2) == 2);
							FEncipherOnly = ((Content[1] & 1) == 1);
						}
						// DecipherOnly is the high bit of a third byte. Flags are assigned only
						// when their byte exists, so a shorter string leaves those flags at their
						// earlier values.
						if (length >= 3)
						{
							FDecipherOnly = ((Content[2] & 128) == 128);
						}
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				// The parse tree is freed even when the invalid-extension error is raised.
				object tmpobj = ASN1;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				ASN1 = tmpobj as TElASN1ConstrainedTag;
			}
		}
		
		public TElKeyUsageExtension() : base()
		{
			;
		}
		
		/// <summary>
		/// Each setter here and below only assigns its field.
		/// </summary>
		public bool DigitalSignature
		{
			get
			{
				return FDigitalSignature;
			}
			set
			{
				FDigitalSignature = value;
			}
		}
		
		public bool NonRepudiation
		{
			get
			{
				return FNonRepudiation;
			}
			set
			{
				FNonRepudiation = value;
			}
		}
		
		public bool KeyEncipherment
		{
			get
			{
				return FKeyEncipherment;
			}
			set
			{
				FKeyEncipherment = value;
			}
		}
		
		public bool DataEncipherment
		{
			get
			{
				return FDataEncipherment;
			}
			set
			{
				FDataEncipherment = value;
			}
		}
		
		public bool KeyAgreement
		{
			get
			{
				return FKeyAgreement;
			}
			set
			{
				FKeyAgreement = value;
			}
		}
		
		public bool KeyCertSign
		{
			get
			{
				return FKeyCertSign;
			}
			set
			{
				FKeyCertSign = value;
			}
		}
		
		public bool CRLSign
		{
			get
			{
				return FCRLSign;
			}
			set
			{
				FCRLSign = value;
			}
		}
		
		public bool EncipherOnly
		{
			get
			{
				return FEncipherOnly;
			}
			set
			{
				FEncipherOnly = value;
			}
		}
		
		public bool DecipherOnly
		{
			get
			{
				return FDecipherOnly;
			}
			set
			{
				FDecipherOnly = value;
			}
		}
	} // TElKeyUsageExtension
}
