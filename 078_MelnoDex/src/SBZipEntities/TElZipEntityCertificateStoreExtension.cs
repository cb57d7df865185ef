namespace SBZipEntities
{
	/// <summary>
	/// The PKCS#7 store of X.509 certificates (0x0014) that the first central header of a signed
	/// archive carries; also the recipient certificate list (0x0019).
	/// </summary>
	public class TElZipEntityCertificateStoreExtension : TElZipEntityExtension
	{
		public TElZipEntityCertificateStoreExtension(uint ExtensionType) : base(ExtensionType)
		{
		}

		public byte[] StoreData
		{
			get { return FData; }
			set { FData = value ?? new byte[0]; }
		}
	}
}
