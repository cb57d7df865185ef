namespace SBDCPKIConstants
{
	/// <summary>
	/// Object identifiers of the DC protocol's own entries: the certificates a signer returns in a
	/// response, and the signing parameters a PKCS#7 request carries. They lie under the UUID arc
	/// 2.25.314251812022323285109450979820660297794 (X.667) and are only read back by this library.
	/// </summary>
	public class __Global
	{
		static readonly byte[] DCArc = SBUtils.__Global.StringToBinary("6983D8EAD9A3CCB6E2A0A9ADC3828181E09EA042");

		static byte[] Oid(int Last) { return SBUtils.__Global.SBConcatArrays(DCArc, (byte)Last); }

		public static readonly byte[] SB_OID_DC_SIGNING_CERTIFICATE = Oid(1);
		public static readonly byte[] SB_OID_DC_CERTIFICATE = Oid(2);
		public static readonly byte[] SB_OID_DC_PDF_USER_DATA = Oid(3);

		public static readonly byte[] SB_OID_DC_PKCS7_INSERT_MESSAGE_DIGESTS = Oid(10);
		public static readonly byte[] SB_OID_DC_PKCS7_INSERT_SIGNING_TIME = Oid(11);
		public static readonly byte[] SB_OID_DC_PKCS7_INSERT_CONTENT_TYPE = Oid(12);
		public static readonly byte[] SB_OID_DC_PKCS7_USE_GENERALIZED_TIME = Oid(13);
		public static readonly byte[] SB_OID_DC_PKCS7_INCLUDE_CERTIFICATES = Oid(14);
		public static readonly byte[] SB_OID_DC_PKCS7_INCLUDE_CHAIN = Oid(15);
		public static readonly byte[] SB_OID_DC_PKCS7_INSERT_SIGNING_CERTIFICATE = Oid(16);
		public static readonly byte[] SB_OID_DC_PKCS7_FORCE_SIGNING_CERTIFICATE_V2 = Oid(17);
		public static readonly byte[] SB_OID_DC_PKCS7_SIGNED_DATA_VERSION = Oid(18);
		public static readonly byte[] SB_OID_DC_PKCS7_SIGNED_ATTRIBUTES = Oid(19);
		public static readonly byte[] SB_OID_DC_PKCS7_UNSIGNED_ATTRIBUTES = Oid(20);
		public static readonly byte[] SB_OID_DC_PKCS7_CONTENT_TYPE = Oid(21);
		public static readonly byte[] SB_OID_DC_PKCS7_SIGNING_TIME = Oid(22);
		public static readonly byte[] SB_OID_DC_PKCS7_USE_UNDEF_SIZE = Oid(23);
		public static readonly byte[] SB_OID_DC_PKCS7_TIMESTAMP = Oid(24);
		public static readonly byte[] SB_OID_DC_PKCS7_TIMESTAMP_SERVICE = Oid(25);
		public static readonly byte[] SB_OID_DC_PKCS7_TIMESTAMP_HASH_ALGORITHM = Oid(26);
		public static readonly byte[] SB_OID_DC_PKCS7_IGNORE_TIMESTAMP_FAILURE = Oid(27);
	}
}
