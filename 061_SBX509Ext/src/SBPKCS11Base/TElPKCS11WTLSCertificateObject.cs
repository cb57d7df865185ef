namespace SBPKCS11Base
{
	/// <summary>
	/// A WTLS certificate on a token (CKC_WTLS).
	/// </summary>
	public class TElPKCS11WTLSCertificateObject : TElPKCS11CertificateObject
	{
		public TElPKCS11WTLSCertificateObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otWTLSCertificate;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11WTLSCertificateObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}
	}
}
