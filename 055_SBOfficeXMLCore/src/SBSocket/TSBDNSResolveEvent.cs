namespace SBSocket
{
	/// <summary>
	/// Reports a resolved host name, its answer records, the result code and the DNSSEC status.
	/// </summary>
	public delegate void TSBDNSResolveEvent(object Sender, string HostName, JalroRen.TElDNSResourceRecordSet Response, int aResult, byte SecurityStatus);
}
