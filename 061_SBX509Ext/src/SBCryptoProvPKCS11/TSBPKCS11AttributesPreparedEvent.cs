using SBCryptoProv;
using SBPKCS11Base;

namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// Lets the application see and change the attributes of a token object before it is created.
	/// </summary>
	public delegate void TSBPKCS11AttributesPreparedEvent(object Sender, TElCustomCryptoKey Key,
		TSBPKCS11CryptoObjectOperation Operation, TElPKCS11AttributeList Attributes, object Data);
}
