namespace JalroRen
{
	/// <summary>
	/// Asks whether a DNSSEC public key is to be trusted.
	/// </summary>
	public delegate void TSBDNSKeyValidateEvent(object Sender, TElDNSPublicKeyRecord Key, ref bool Valid);
}
