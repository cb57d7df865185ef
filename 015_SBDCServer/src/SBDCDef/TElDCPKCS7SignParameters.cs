using System;
using SBUtils;
using SBRDN;
using SBPKCS7Utils;
using SBDC;
using static SBDCPKIConstants.__Global;

namespace SBDCDef
{
	/// <summary>
	/// The options of a PKCS#7 signature that a client asks the DC server for. They travel as
	/// entries of the request's parameters (an RDN); SaveToRDN writes them, LoadFromRDN reads them
	/// back, and what is missing keeps its default.
	/// </summary>
	public class TElDCPKCS7SignParameters : TSBDisposableBase
	{
		public bool InsertMessageDigests = true;
		public bool InsertSigningTime = true;
		public bool InsertContentType = true;
		public bool UseGeneralizedTimeFormat = true;
		public bool IncludeCertsToSgnData = true;
		public bool IncludeCertChain = false;
		public bool InsertSigningCertificateAttr = false;
		public bool ForceSigningCertificateV2Usage = false;
		public bool UseUndefSize = false;
		public bool Timestamp = false;
		public bool IgnoreTimestampFailure = false;
		public int SgnDataVersion = 0;
		public byte[] ContentType = SBConstants.__Global.SB_OID_PKCS7_DATA;
		public DateTime SigningTime = DateTime.UtcNow;
		public byte[] TimestampServiceID = SBUtils.__Global.EmptyArray();
		public int TimestampHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
		public TElPKCS7Attributes CustomSignedAttributes = new TElPKCS7Attributes();
		public TElPKCS7Attributes CustomUnsignedAttributes = new TElPKCS7Attributes();

		public override void Destroy()
		{
			object o = CustomSignedAttributes;
			SBUtils.__Global.FreeAndNil(ref o);
			o = CustomUnsignedAttributes;
			SBUtils.__Global.FreeAndNil(ref o);
			base.Destroy();
		}

		static byte[] Get(TElRelativeDistinguishedName RDN, byte[] OID)
		{
			int i = RDN.IndexOf(OID);
			return i >= 0 ? RDN.get_Values(i) : null;
		}

		static bool GetBool(TElRelativeDistinguishedName RDN, byte[] OID, bool Def)
		{
			return SBDC.__Global.DCByteArrayToBool(Get(RDN, OID), Def);
		}

		static int GetInt(TElRelativeDistinguishedName RDN, byte[] OID, int Def)
		{
			byte[] v = Get(RDN, OID);
			return v != null && v.Length == 4 ? (v[0] << 24) | (v[1] << 16) | (v[2] << 8) | v[3] : Def;
		}

		static byte[] IntBytes(int V)
		{
			return new byte[] { (byte)(V >> 24), (byte)(V >> 16), (byte)(V >> 8), (byte)V };
		}

		static byte[] Attrs(TElPKCS7Attributes A)
		{
			byte[] Buf = null;
			int Size = 0;
			A.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			A.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			return Buf;
		}

		public void LoadFromRDN(TElRelativeDistinguishedName RDN)
		{
			InsertMessageDigests = GetBool(RDN, SB_OID_DC_PKCS7_INSERT_MESSAGE_DIGESTS, InsertMessageDigests);
			InsertSigningTime = GetBool(RDN, SB_OID_DC_PKCS7_INSERT_SIGNING_TIME, InsertSigningTime);
			InsertContentType = GetBool(RDN, SB_OID_DC_PKCS7_INSERT_CONTENT_TYPE, InsertContentType);
			UseGeneralizedTimeFormat = GetBool(RDN, SB_OID_DC_PKCS7_USE_GENERALIZED_TIME, UseGeneralizedTimeFormat);
			IncludeCertsToSgnData = GetBool(RDN, SB_OID_DC_PKCS7_INCLUDE_CERTIFICATES, IncludeCertsToSgnData);
			IncludeCertChain = GetBool(RDN, SB_OID_DC_PKCS7_INCLUDE_CHAIN, IncludeCertChain);
			InsertSigningCertificateAttr = GetBool(RDN, SB_OID_DC_PKCS7_INSERT_SIGNING_CERTIFICATE, InsertSigningCertificateAttr);
			ForceSigningCertificateV2Usage = GetBool(RDN, SB_OID_DC_PKCS7_FORCE_SIGNING_CERTIFICATE_V2, ForceSigningCertificateV2Usage);
			UseUndefSize = GetBool(RDN, SB_OID_DC_PKCS7_USE_UNDEF_SIZE, UseUndefSize);
			Timestamp = GetBool(RDN, SB_OID_DC_PKCS7_TIMESTAMP, Timestamp);
			IgnoreTimestampFailure = GetBool(RDN, SB_OID_DC_PKCS7_IGNORE_TIMESTAMP_FAILURE, IgnoreTimestampFailure);
			SgnDataVersion = GetInt(RDN, SB_OID_DC_PKCS7_SIGNED_DATA_VERSION, SgnDataVersion);
			TimestampHashAlgorithm = GetInt(RDN, SB_OID_DC_PKCS7_TIMESTAMP_HASH_ALGORITHM, TimestampHashAlgorithm);
			ContentType = Get(RDN, SB_OID_DC_PKCS7_CONTENT_TYPE) ?? ContentType;
			TimestampServiceID = Get(RDN, SB_OID_DC_PKCS7_TIMESTAMP_SERVICE) ?? TimestampServiceID;
			byte[] t = Get(RDN, SB_OID_DC_PKCS7_SIGNING_TIME);
			if (t != null && t.Length == 8)
				SigningTime = DateTime.FromBinary(BitConverter.ToInt64(t, 0));
			byte[] a = Get(RDN, SB_OID_DC_PKCS7_SIGNED_ATTRIBUTES);
			if (a != null && a.Length > 0)
				CustomSignedAttributes.LoadFromBuffer(a, 0, a.Length);
			a = Get(RDN, SB_OID_DC_PKCS7_UNSIGNED_ATTRIBUTES);
			if (a != null && a.Length > 0)
				CustomUnsignedAttributes.LoadFromBuffer(a, 0, a.Length);
		}

		public void SaveToRDN(TElRelativeDistinguishedName RDN)
		{
			RDN.Add(SB_OID_DC_PKCS7_INSERT_MESSAGE_DIGESTS, SBDC.__Global.DCBoolToByteArray(InsertMessageDigests));
			RDN.Add(SB_OID_DC_PKCS7_INSERT_SIGNING_TIME, SBDC.__Global.DCBoolToByteArray(InsertSigningTime));
			RDN.Add(SB_OID_DC_PKCS7_INSERT_CONTENT_TYPE, SBDC.__Global.DCBoolToByteArray(InsertContentType));
			RDN.Add(SB_OID_DC_PKCS7_USE_GENERALIZED_TIME, SBDC.__Global.DCBoolToByteArray(UseGeneralizedTimeFormat));
			RDN.Add(SB_OID_DC_PKCS7_INCLUDE_CERTIFICATES, SBDC.__Global.DCBoolToByteArray(IncludeCertsToSgnData));
			RDN.Add(SB_OID_DC_PKCS7_INCLUDE_CHAIN, SBDC.__Global.DCBoolToByteArray(IncludeCertChain));
			RDN.Add(SB_OID_DC_PKCS7_INSERT_SIGNING_CERTIFICATE, SBDC.__Global.DCBoolToByteArray(InsertSigningCertificateAttr));
			RDN.Add(SB_OID_DC_PKCS7_FORCE_SIGNING_CERTIFICATE_V2, SBDC.__Global.DCBoolToByteArray(ForceSigningCertificateV2Usage));
			RDN.Add(SB_OID_DC_PKCS7_USE_UNDEF_SIZE, SBDC.__Global.DCBoolToByteArray(UseUndefSize));
			RDN.Add(SB_OID_DC_PKCS7_TIMESTAMP, SBDC.__Global.DCBoolToByteArray(Timestamp));
			RDN.Add(SB_OID_DC_PKCS7_IGNORE_TIMESTAMP_FAILURE, SBDC.__Global.DCBoolToByteArray(IgnoreTimestampFailure));
			RDN.Add(SB_OID_DC_PKCS7_SIGNED_DATA_VERSION, IntBytes(SgnDataVersion));
			RDN.Add(SB_OID_DC_PKCS7_TIMESTAMP_HASH_ALGORITHM, IntBytes(TimestampHashAlgorithm));
			RDN.Add(SB_OID_DC_PKCS7_CONTENT_TYPE, ContentType);
			RDN.Add(SB_OID_DC_PKCS7_TIMESTAMP_SERVICE, TimestampServiceID);
			RDN.Add(SB_OID_DC_PKCS7_SIGNING_TIME, BitConverter.GetBytes(SigningTime.ToBinary()));
			RDN.Add(SB_OID_DC_PKCS7_SIGNED_ATTRIBUTES, Attrs(CustomSignedAttributes));
			RDN.Add(SB_OID_DC_PKCS7_UNSIGNED_ATTRIBUTES, Attrs(CustomUnsignedAttributes));
		}
	}
}
