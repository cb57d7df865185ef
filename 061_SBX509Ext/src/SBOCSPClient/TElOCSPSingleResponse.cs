/*
 * Parses one OCSP single response from its ASN.1 tree into a certificate ID (hash algorithm,
 * issuer name hash, issuer key hash and serial number), a status code, update times and revocation
 * data. It then matches certificates or signers against that ID. LoadFromTag must run first,
 * because CertMatches and SignerMatches compare against the fields it fills, and the read-only
 * properties just return them. Both match methods recompute the ID through GetOCSPCertID with the
 * stored hash algorithm. They swallow any exception and report false.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using SBOCSPCommon;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBPKCS7;
using SBPKCS7Utils;

namespace SBOCSPClient
{
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TElOCSPSingleResponse {
	private int FHashAlgorithm;
	private byte[] FIssuerNameHash;
	private byte[] FIssuerKeyHash;
	private byte[] FSerialNumber;
	/// <summary>
	/// Holds 0, 1 or 2 depending on which status choice tag LoadFromTag finds.
	/// </summary>
	private short FCertStatus;
	private System.DateTime FThisUpdate;
	private System.DateTime FNextUpdate;
	private System.DateTime FRevocationTime;
	private int FRevocationReasons;

	public void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag) {
		if (Tag.TagId != 48) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		// A single response needs at least a certID SEQUENCE, a certStatus element and a
		// thisUpdate GeneralizedTime (tag 0x18), in that order; later elements are optional.
		if (Tag.Count < 3 || !Tag.GetField(0).CheckType((byte)(0x30), true) || !Tag.GetField(2).CheckType((byte)(0x18), false)) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		TElASN1ConstrainedTag CertID = ((Tag.GetField(0) as TElASN1ConstrainedTag));
		// CertID must have exactly four parts: an AlgorithmIdentifier sequence, two OCTET STRING
		// hashes and an INTEGER serial number.
		if (CertID.Count != 4) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		if (!CertID.GetField(0).CheckType((byte)(0x30), true) || !CertID.GetField(1).CheckType((byte)(0x04), false) || !CertID.GetField(2).CheckType((byte)(0x04), false) || !CertID.GetField(3).CheckType((byte)(0x02), false)) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		byte[] ShaOID = {};
		byte[] AlgParams = {};
		if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(CertID.GetField(0), ref ShaOID, ref AlgParams, false) != 0) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		// The hash algorithm is kept so that CertMatches and SignerMatches hash the candidate
		// issuer the same way.
		FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(ShaOID);
		FIssuerNameHash = ((CertID.GetField(1) as TElASN1SimpleTag)).Content;
		FIssuerKeyHash = ((CertID.GetField(2) as TElASN1SimpleTag)).Content;
		FSerialNumber = ((CertID.GetField(3) as TElASN1SimpleTag)).Content;
		// Status defaults to 2. A primitive [0] tag (0x80) gives 0, a constructed [1] tag (0xA1)
		// gives 1, and any other tag leaves 2.
		FCertStatus = (short)(2);
		if (Tag.GetField(1).CheckType((byte)(0x80), false)) {
			FCertStatus = (short)(0);
		} else  {
			if (Tag.GetField(1).CheckType((byte)(0xA1), true)) {
				FCertStatus = (short)(1);
				TElASN1ConstrainedTag RevokedInfo = (Tag.GetField(1) as TElASN1ConstrainedTag);
				if (RevokedInfo.Count < 1) {
					throw new EElOCSPError("Invalid single OCSP response");
				}
				if (RevokedInfo.GetField(0).CheckType((byte)(0x18), false)) {
					// The revocation time is read only when the first element is a
					// GeneralizedTime; otherwise it keeps its previous value.
					FRevocationTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((RevokedInfo.GetField(0) as TElASN1SimpleTag)).Content));
				}
				FRevocationReasons = 0;
				if (RevokedInfo.Count > 1 && RevokedInfo.GetField(1).CheckType((byte)(0xA0), true)) {
					RevokedInfo = (RevokedInfo.GetField(1) as TElASN1ConstrainedTag);
					if (RevokedInfo.Count == 1 && !RevokedInfo.GetField(0).IsConstrained) {
						int ReasonFlags;
						// Byte 0 of DER BIT STRING content is the unused-bits count, so the flag
						// bits start at index 1; index 2, when present, supplies the bits from
						// 0x100 up.
						byte[] Reasons = ((RevokedInfo.GetField(0) as TElASN1SimpleTag)).Content;
						if ((Reasons == null ? 0 : Reasons.Length) > 2) {
							ReasonFlags = Reasons[1] + (Reasons[2] << 8);
						} else  {
							if ((Reasons == null ? 0 : Reasons.Length) == 2) {
								ReasonFlags = Reasons[1];
							} else  {
								ReasonFlags = 0;
							}
						}
						int dwReasons = 0;
						// Bits 0x400, 0x200, 0x100 and 0x80 keep their positions, while 0x40
						// through 0x02 are mirrored into 0x02 through 0x40. For example, content
						// {0, 0x40} gives ReasonFlags 0x40 and dwReasons 0x02, and bit 0x01 is not
						// carried over.
						if ((ReasonFlags & 0x0400) == 0x0400) {
							dwReasons |= 0x00000400;
						}
						if ((ReasonFlags & 0x0200) == 0x0200) {
							dwReasons |= 0x00000200;
						}
						if ((ReasonFlags & 0x0100) == 0x0100) {
							dwReasons |= 0x00000100;
						}
						if ((ReasonFlags & 0x0080) != 0) {
							dwReasons |= 0x00000080;
						}
						if ((ReasonFlags & 0x0040) != 0) {
							dwReasons |= 0x00000002;
						}
						if ((ReasonFlags & 0x0020) != 0) {
							dwReasons |= 0x00000004;
						}
						if ((ReasonFlags & 0x0010) != 0) {
							dwReasons |= 0x00000008;
						}
						if ((ReasonFlags & 0x0008) != 0) {
							dwReasons |= 0x00000010;
						}
						if ((ReasonFlags & 0x0004) != 0) {
							dwReasons |= 0x00000020;
						}
						if ((ReasonFlags & 0x0002) != 0) {
							dwReasons |= 0x00000040;
						}
						FRevocationReasons = dwReasons;
					}
				}
			}
		}
		if (!Tag.GetField(2).CheckType((byte)(0x18), false)) {
			throw new EElOCSPError("Invalid single OCSP response");
		}
		FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((Tag.GetField(2) as TElASN1SimpleTag)).Content));
		int i = 3;
		// This value marks a missing nextUpdate. Only index 3 is examined, and only a [0] wrapper
		// holding a single GeneralizedTime replaces it.
		FNextUpdate = System.DateTime.FromOADate(0);
		if ((i < Tag.Count) && Tag.GetField(i).CheckType((byte)(0xA0), true)) {
			TElASN1ConstrainedTag NextUpdate = (Tag.GetField(i) as TElASN1ConstrainedTag);
			if (NextUpdate.Count == 1 &&  NextUpdate.GetField(0).CheckType((byte)(0x18), false)) {
				FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((NextUpdate.GetField(0) as TElASN1SimpleTag)).Content));
			}
		}
	}
	
	public bool CertMatches(SBX509.TElX509Certificate Cert, [DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer) {
		byte[] IssuerNameHash = {};
		byte[] IssuerKeyHash = {};
		bool result = false;
		try {
			// GetOCSPCertID hashes the issuer data with the response's algorithm; any exception
			// there or in the comparisons becomes a false result.
			__Global.GetOCSPCertID(Cert, Issuer, FHashAlgorithm, ref IssuerNameHash, ref IssuerKeyHash);
			if ((SBUtils.__Global.CompareContent(IssuerNameHash, FIssuerNameHash) && SBUtils.__Global.CompareContent(Cert.SerialNumber, FSerialNumber))) {
				// Without an issuer the key hash is not compared, so the name hash and serial
				// number alone decide the match.
				if (Issuer != null) {
					result = SBUtils.__Global.CompareContent(IssuerKeyHash, FIssuerKeyHash);
				} else  {
					result = true;
				}
			}
		} catch {
		}
		return result;
	}
	
	public bool SignerMatches(TElPKCS7Issuer Signer, [DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer) {
		byte[] IssuerNameHash = {};
		byte[] IssuerKeyHash = {};
		bool result = false;
		try {
			// Same steps as CertMatches, applied to a PKCS#7 signer identifier instead of a
			// certificate.
			__Global.GetOCSPCertID(Signer, Issuer, FHashAlgorithm, ref IssuerNameHash, ref IssuerKeyHash);
			if ((SBUtils.__Global.CompareContent(IssuerNameHash, FIssuerNameHash) && SBUtils.__Global.CompareContent(Signer.SerialNumber, FSerialNumber))) {
				if (Issuer != null) {
					result = SBUtils.__Global.CompareContent(IssuerKeyHash, FIssuerKeyHash);
				} else  {
					result = true;
				}
			}
		} catch {
		}
		return result;
	}
	
	public TElOCSPSingleResponse() {
	}
	
	public int HashAlgorithm { get {
		return FHashAlgorithm;
	}}
	
	public byte[] IssuerNameHash { get {
		return FIssuerNameHash;
	}}
	
	public byte[] IssuerKeyHash { get {
		return FIssuerKeyHash;
	}}
	
	public byte[] SerialNumber { get {
		return FSerialNumber;
	}}
	
	public short CertStatus { get {
		return FCertStatus;
	}}
	
	public System.DateTime ThisUpdate { get {
		return FThisUpdate;
	}}
	
	public System.DateTime NextUpdate { get {
		return FNextUpdate;
	}}
	
	public System.DateTime RevocationTime { get {
		return FRevocationTime;
	}}
	
	public int RevocationReasons { get {
		return FRevocationReasons;
	}}
	
}

}
