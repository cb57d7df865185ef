namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>
		/// Loads a .NET certificate: with its private key where the key can be exported (through
		/// PKCS#12), else the certificate alone (DER).
		/// </summary>
		public void FromX509Certificate2(System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate)
		{
			if (Certificate.HasPrivateKey)
			{
				byte[] Pfx = null;
				try { Pfx = Certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, ""); }
				catch (System.Security.Cryptography.CryptographicException) { }
				if ((Pfx != null) && (LoadFromBufferPFX(Pfx, "") == 0))
					return;
			}
			LoadFromBuffer(Certificate.RawData);
		}
	}
}
