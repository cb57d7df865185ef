namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>The id an archive's strong encryption and signatures name this certificate by: the SHA-1 of its public key.</summary>
		public byte[] GetZIPCertIdentifier()
		{
			byte[] Blob;
			GetPublicKeyBlob(out Blob);
			using (System.Security.Cryptography.SHA1 H = System.Security.Cryptography.SHA1.Create())
				return H.ComputeHash(Blob);
		}

		/// <summary>The algorithm of the subject's public key, as an algorithm identifier of its kind.</summary>
		public SBAlgorithmIdentifier.TElAlgorithmIdentifier PublicKeyAlgorithmIdentifier
		{
			get
			{
				SBAlgorithmIdentifier.TElAlgorithmIdentifier Result = PublicKeyAlgorithm == 0 ? new SBAlgorithmIdentifier.TElRSAAlgorithmIdentifier() : new SBAlgorithmIdentifier.TElAlgorithmIdentifier();
				Result.Algorithm = PublicKeyAlgorithm;
				return Result;
			}
		}
	}
}
