namespace SBPKCS11Base
{
	/// <summary>
	/// An X.509 attribute certificate on a token (CKC_X_509_ATTR_CERT).
	/// </summary>
	public class TElPKCS11X509AttributeCertificateObject : TElPKCS11CertificateObject
	{
		public TElPKCS11X509AttributeCertificateObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otAttributeCertificate;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11X509AttributeCertificateObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}
	}
}
