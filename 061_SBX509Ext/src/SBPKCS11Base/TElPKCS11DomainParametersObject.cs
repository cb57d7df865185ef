namespace SBPKCS11Base
{
	/// <summary>
	/// Domain parameters on a token (CKO_DOMAIN_PARAMETERS).
	/// </summary>
	public class TElPKCS11DomainParametersObject : TElPKCS11Object
	{
		public TElPKCS11DomainParametersObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otDomainParameters;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11DomainParametersObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}
	}
}
