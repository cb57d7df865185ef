using SBCryptoProv;

namespace SBCryptoProvCard
{
	/// <summary>
	/// Decides whether a card object is listed; AssociatedWithObj, when not null, is the object
	/// the listed ones must belong to.
	/// </summary>
	public delegate bool TSBSmartCardConditionalListFunc(object Sender, object Obj, byte[] ObjType,
		object AssociatedWithObj, object Data, TElCPParameters Pars);
}
