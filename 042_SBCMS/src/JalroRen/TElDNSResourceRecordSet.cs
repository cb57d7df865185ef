using System.Collections.Generic;

namespace JalroRen
{
	/// <summary>
	/// The resource records of one DNS answer.
	/// </summary>
	public class TElDNSResourceRecordSet : List<TElDNSResourceRecord>
	{
	}
}
