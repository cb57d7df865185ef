namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>A value the owner of the certificate may mark it with (the PE signer marks the certificates it added).</summary>
		public object Tag { get; set; }

		/// <summary>The digest of the certificate's DER encoding (the certificate hashes of CMS archive timestamps).</summary>
		public byte[] GetCertificateHash(int Algorithm)
		{
			SBHashFunction.TElHashFunction Func = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			byte[] Data = CertificateBinary;
			Func.Update(Data, 0, Data.Length);
			return Func.Finish();
		}
	}
}
