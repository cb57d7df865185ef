namespace SBX509
{
	public partial class TElX509Certificate
	{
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
