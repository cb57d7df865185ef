namespace JalroRen
{
	/// <summary>
	/// A DNS resource record; Data holds its RDATA, by which TElDNSResourceRecordComparer orders
	/// the records of a set (canonical order, RFC 4034 section 6.3).
	/// </summary>
	public class TElDNSResourceRecord
	{
		public byte[] Data;
	}
}
