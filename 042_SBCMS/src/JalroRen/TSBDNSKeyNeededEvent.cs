namespace JalroRen
{
	/// <summary>
	/// Asks for the DNSSEC public key (KeyTag, Algorithm) of the zone Owner.
	/// </summary>
	public delegate void TSBDNSKeyNeededEvent(object Sender, string Owner, ushort KeyTag, byte Algorithm, ref TElDNSPublicKeyRecord Key, ref bool ReleaseKey);
}
