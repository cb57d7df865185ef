/*
 * Builds the DER fragments and SHA-1 hashes used for OCSP: hashes of a certificate's encoded
 * issuer name and of its public key blob, a nonce extension list, and a SHA-1 AlgorithmIdentifier.
 * The static constructor first forces the type initializers of the ASN.1, X.509, SHA, OCSP-common
 * and other units that these helpers call, and then runs the empty SBOCSPClient hook.
 */
namespace SBOCSPClient;

public class Unit
{
	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBX509.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSHA.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBRDN.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBOCSPCommon.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPublicKeyCrypto.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBCustomCertStorage.Unit).TypeHandle );
		SBOCSPClient();
	}

	/// <summary>
	/// Hashes d with SHA-1 and turns the 160-bit digest value into a 20-byte array.
	/// </summary>
	internal static byte[] SHA1Digest(byte[] d)
	{
		SBUtils.TMessageDigest160 dig = SBSHA.Unit.HashSHA1(d);
		return SBUtils.__Global.DigestToBinary160(dig);
	}

	internal static byte[] issuerNameHash(SBX509.TElX509Certificate cert)
	{
		byte[] Write = cert.WriteIssuer();
		return SHA1Digest(Write);
	}

	internal static byte[] publicKeyHash(SBX509.TElX509Certificate cert)
	{
		byte[] Bl;
		cert.GetPublicKeyBlob(out Bl);
		return SHA1Digest(Bl);
	}

	/// <summary>
	/// Wraps value as SEQUENCE { SEQUENCE { nonce OID, OCTET STRING value } }. The outer
	/// one-element sequence makes the result a list that holds a single extension, and the OID must
	/// come before the value.
	/// </summary>
	internal static byte[] WriteNonce(byte[] value)
	{
		byte[] Write;
		byte[][] Elements = new byte[2][];
		Elements[0] = SBASN1.Unit.WriteOID((byte[])SBOCSPCommon.Unit.SB_OCSP_OID_NONCE);
		Elements[1] = SBASN1.Unit.WriteOctetString(value);
		Write = SBASN1.Unit.WriteSequence(Elements);
		Elements = new byte[1][];
		Elements[0] = Write;
		return SBASN1.Unit.WriteSequence(Elements);
	}

	/// <summary>
	/// Returns SEQUENCE { SHA-1 OID, NULL }, where NULL fills the parameters field.
	/// </summary>
	internal static byte[] WriteHashAlgorithm()
	{
		byte[] AlgOID = (byte[])SBConstants.__Global.SB_OID_SHA1;
		byte[][] Elements = new byte[2][];
		Elements[0] = SBASN1.Unit.WriteOID(AlgOID);
		Elements[1] = SBASN1.Unit.WriteNULL();
		return SBASN1.Unit.WriteSequence(Elements);
	}

	public static void SBOCSPClient()
	{
	}
}
