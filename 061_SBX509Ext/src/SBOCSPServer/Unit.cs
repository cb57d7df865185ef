/*
 * Builds DER byte strings for OCSP responder output: a nonce extension, an encoded name, the
 * response wrapper, a SHA-1 digest, a hash-algorithm identifier and a public-key hash. Each method
 * is static and keeps no state between calls. The static constructor first forces the listed
 * units' class constructors to run, so their static constants are ready before any method here
 * reads them.
 */
using System;

namespace SBOCSPServer
{
public class Unit
{
	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBRDN.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSHA.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBX509.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBOCSPCommon.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPublicKeyCrypto.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBCustomCertStorage.Unit).TypeHandle);
		SBOCSPServer();
	}

	/// <summary>
	/// Wraps a sequence of the nonce OID and an octet string holding value inside a one-element
	/// outer sequence. X is shrunk to one slot and reused to hold the inner result.
	/// </summary>
	internal static byte[] WriteNonce(byte[] value)
	{
		byte[] Result = default(byte[]);
		byte[][] X = default(byte[][]);
		X = new byte[2][];
		X[0] = SBASN1.Unit.WriteOID((byte[])SBOCSPCommon.Unit.SB_OCSP_OID_NONCE);
		X[1] = SBASN1.Unit.WriteOctetString(value);
		Result = SBASN1.Unit.WriteSequence(X);
		Array.Resize(ref X, 1);
		X[0] = Result;
		Result = SBASN1.Unit.WriteSequence(X);
		return Result;
	}
	
	/// <summary>
	/// The first SaveToBuffer call gets an empty buffer and leaves i set to a length. That length
	/// sizes Result for the second call, and the last resize trims Result to the length the second
	/// call reports.
	/// </summary>
	internal static byte[] WriteName(SBRDN.TElRelativeDistinguishedName n)
	{
		byte[] Result = default(byte[]);
		SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
		int i = 0;
		n.SaveToTag(Tag);
		Tag.SaveToBuffer(ref Result, ref i);
		Array.Resize(ref Result, Math.Max(i, 0));
		Tag.SaveToBuffer(ref Result, ref i);
		Array.Resize(ref Result, Math.Max(i, 0));
		return Result;
	}
	
	/// <summary>
	/// rse is a DER ENUMERATED (tag 0x0A, length 1) holding rs cast to byte, so values above 255
	/// wrap. For example, rs = 0 gives 0A 01 00. When b is null or empty, the result is a sequence
	/// holding only the status.
	/// </summary>
	internal static byte[] WriteResponse(int rs, byte[] b)
	{
		byte[] Result = default(byte[]);
		byte[][] X = default(byte[][]);
		byte[] rse = default(byte[]);
		byte[] br = default(byte[]);
		
		X = new byte[2][];
		rse = new byte[3];
		rse[0] = 0x0A;
		rse[1] = 0x01;
		rse[2] = ((byte)(rs));
		if ((b != null ? b.Length : 0) > 0)
		{
			X[0] = SBASN1.Unit.WriteOID((byte[])SBOCSPCommon.Unit.SB_OCSP_OID_BASIC_RESPONSE);
			X[1] = SBASN1.Unit.WriteOctetString(b);
			br = SBASN1.Unit.WriteExplicit(SBASN1.Unit.WriteSequence(X));
			// X is emptied here so the resize below starts from a fresh one-slot array rather than
			// keeping the OID entry.
			X = new byte[0][];
		}
		Array.Resize(ref X, 1);
		X[0] = rse;
		if ((b != null ? b.Length : 0) > 0)
		{
			Array.Resize(ref X, 2);
			X[1] = br;
		}
		Result = SBASN1.Unit.WriteSequence(X);
		return Result;
	}
	
	/// <summary>
	/// Hashes d with SHA-1 and turns the 160-bit digest value into a 20-byte array.
	/// </summary>
	internal static byte[] SHA1Digest(byte[] d)
	{
		byte[] Result = default(byte[]);
		SBUtils.TMessageDigest160 dg = default(SBUtils.TMessageDigest160);
		dg = SBSHA.Unit.HashSHA1(d);
		Result = SBUtils.__Global.DigestToBinary160(dg);
		return Result;
	}
	
	/// <summary>
	/// Returns a sequence of the OID followed by an ASN.1 NULL as its parameters.
	/// </summary>
	internal static byte[] WriteHashAlgorithm()
	{
		byte[] Result = default(byte[]);
		byte[][] X = default(byte[][]);
		X = new byte[2][];
		X[0] = SBASN1.Unit.WriteOID((byte[])SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION);
		X[1] = SBASN1.Unit.WriteNULL();
		Result = SBASN1.Unit.WriteSequence(X);
		return Result;
	}
	
	/// <summary>
	/// Hashes, with SHA-1, the blob that GetPublicKeyBlob returns.
	/// </summary>
	internal static byte[] publicKeyHash(SBX509.TElX509Certificate cert)
	{
		byte[] Result = default(byte[]);
		byte[] pkBlob = default(byte[]);
		cert.GetPublicKeyBlob(out pkBlob);
		Result = SHA1Digest(pkBlob);
		return Result;
	}

	public static void SBOCSPServer()
	{}
}
}
