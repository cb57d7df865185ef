using System;
using SBUtils;

namespace SBZipEntities
{
	/// <summary>Tag 1 of the NTFS extra field: modification, access and creation times (local time here).</summary>
	public class TElZipNTFSTimesTag : TSBDisposableBase
	{
		public DateTime ModifyTime;
		public DateTime AccessTime;
		public DateTime CreateTime;
	}
}
