using SBCryptoProv;

namespace SBCryptoProvCard
{
	/// <summary>
	/// Lets the application see and change the parameters of a card key before the card operation
	/// that uses them.
	/// </summary>
	public delegate void TSBSmartCardCryptoProviderAttributesPreparedEvent(object Sender, TElCustomCryptoKey Key,
		TSBSmartCardCryptoContextOperation Operation, TElCPParameters Attributes, object Data);
}
