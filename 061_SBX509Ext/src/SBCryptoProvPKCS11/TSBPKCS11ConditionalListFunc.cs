using SBCryptoProv;
using SBPKCS11Base;

namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// Decides whether a token object is listed; AssociatedWithObj, when not null, is the object
	/// the listed ones must belong to.
	/// </summary>
	public delegate bool TSBPKCS11ConditionalListFunc(object Sender, TElPKCS11Object Obj, byte[] ObjType,
		TElPKCS11Object AssociatedWithObj, object Data, TElCPParameters Pars);
}
