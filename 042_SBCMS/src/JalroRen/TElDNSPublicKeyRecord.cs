namespace JalroRen
{
	/// <summary>
	/// A DNSKEY resource record: the zone's public key in Data.
	/// </summary>
	public class TElDNSPublicKeyRecord : TElDNSResourceRecord
	{
	}
}
