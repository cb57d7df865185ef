using System;
using SBUtils;
using SBASN1Tree;

namespace SBX509Ext
{
	/// <summary>
	/// The base of certificate and CRL extensions: an OID, the critical flag and the DER value.
	/// Extensions of a known type parse the value in SetValue and build it in GetValue; any other
	/// keeps it as given.
	/// </summary>
	public partial class TElCustomExtension
	{
		protected const byte SB_ASN1_BOOLEAN = 0x01;
		protected const byte SB_ASN1_INTEGER = 0x02;
		protected const byte SB_ASN1_BITSTRING = 0x03;
		protected const byte SB_ASN1_OCTETSTRING = 0x04;
		protected const byte SB_ASN1_NULL = 0x05;
		protected const byte SB_ASN1_OBJECT = 0x06;
		protected const byte SB_ASN1_ENUMERATED = 0x0A;
		protected const byte SB_ASN1_UTF8STRING = 0x0C;
		protected const byte SB_ASN1_PRINTABLESTRING = 0x13;
		protected const byte SB_ASN1_IA5STRING = 0x16;
		protected const byte SB_ASN1_GENERALIZEDTIME = 0x18;
		protected const byte SB_ASN1_VISIBLESTRING = 0x1A;
		protected const byte SB_ASN1_BMPSTRING = 0x1E;
		protected const byte SB_ASN1_SEQUENCE = 0x30;
		protected const byte SB_ASN1_SET = 0x31;

		protected internal byte[] FOID;
		protected internal bool FCritical;
		protected internal byte[] FValue;

		public TElCustomExtension()
		{
			FOID = SBUtils.__Global.EmptyArray();
			FValue = SBUtils.__Global.EmptyArray();
		}

		protected internal virtual byte[] GetOID()
		{
			return FOID;
		}

		protected internal virtual void SetOID(byte[] Value)
		{
			FOID = SBUtils.__Global.CloneArray(Value);
		}

		protected internal virtual byte[] GetValue()
		{
			return FValue;
		}

		protected internal virtual void SetValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		protected internal virtual void Clear()
		{
			FValue = SBUtils.__Global.EmptyArray();
		}

		protected internal void RaiseInvalidExtensionError()
		{
			throw new EElCertificateException("Invalid extension");
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Writes Extension ::= SEQUENCE { extnID OID, critical BOOLEAN DEFAULT FALSE, extnValue
		/// OCTET STRING } into Tag.
		/// </summary>
		public virtual void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.Clear();
			Tag.TagId = SB_ASN1_SEQUENCE;
			TElASN1SimpleTag STag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			STag.TagId = SB_ASN1_OBJECT;
			STag.Content = OID;
			if (FCritical)
			{
				STag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				STag.TagId = SB_ASN1_BOOLEAN;
				STag.Content = new byte[] { 0xFF };
			}
			STag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			STag.TagId = SB_ASN1_OCTETSTRING;
			STag.Content = Value;
		}

		public bool Critical
		{
			get { return FCritical; }
			set { FCritical = value; }
		}

		public byte[] OID
		{
			get { return GetOID(); }
			set { SetOID(value); }
		}

		public byte[] Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}
	}
}
