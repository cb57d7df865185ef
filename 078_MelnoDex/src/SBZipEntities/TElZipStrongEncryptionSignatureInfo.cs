using SBUtils;

namespace SBZipEntities
{
	/// <summary>
	/// A signature over an entry's content (or the central directory): who signed (issuer and
	/// serial number, or the certificate), the hash algorithm id, the signature and, once the
	/// content has been hashed, the hash it verifies.
	/// </summary>
	public class TElZipStrongEncryptionSignatureInfo : TSBDisposableBase
	{
		protected internal TElZipEntitySignatureExtension FSignatureExtension = new TElZipEntitySignatureExtension(0x0015);
		protected internal byte[] FSignatureData = new byte[0];
		protected SBRDN.TElRelativeDistinguishedName FIssuer = new SBRDN.TElRelativeDistinguishedName();
		protected byte[] FContentHash = new byte[0];
		protected SBX509.TElX509Certificate FSigningCertificate;

		/// <summary>Takes the signer, hash algorithm and signature from the signature field.</summary>
		public void LoadFromExtension()
		{
			byte[] Issuer = FSignatureExtension.Issuer;
			FIssuer = new SBRDN.TElRelativeDistinguishedName();
			if (Issuer.Length > 0 && !FIssuer.LoadFromBuffer(Issuer, 0, Issuer.Length))
				throw new SBZipUtils.EElZipError(124944, "Invalid signature data");
			FSignatureData = SBZipUtils.__Global.ReverseBuffer(FSignatureExtension.Signature);
		}

		public uint HashAlgorithm { get { return FSignatureExtension.HashAlgorithm; } }

		public SBRDN.TElRelativeDistinguishedName Issuer { get { return FIssuer; } }

		public byte[] SerialNumber { get { return FSignatureExtension.SerialNumber; } }

		public byte[] SignatureData { get { return FSignatureData; } }

		public byte[] ContentHash { get { return FContentHash; } set { FContentHash = value ?? new byte[0]; } }

		public SBX509.TElX509Certificate SigningCertificate { get { return FSigningCertificate; } set { FSigningCertificate = value; } }
	}
}
