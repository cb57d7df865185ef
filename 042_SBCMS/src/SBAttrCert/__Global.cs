namespace SBAttrCert
{
	public class __Global
	{
		/// <summary>id-pe-ac-auditIdentity, 1.3.6.1.5.5.7.1.4 (RFC 5755, 4.3.1).</summary>
		public static readonly byte[] SB_OID_AC_AUDIT_IDENTITY = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x01, 0x04 };
		/// <summary>id-ce-noRevAvail, 2.5.29.56 (RFC 5755, 4.3.6).</summary>
		public static readonly byte[] SB_OID_AC_NO_REV_AVAIL = new byte[] { 0x55, 0x1D, 0x38 };
	}
}
