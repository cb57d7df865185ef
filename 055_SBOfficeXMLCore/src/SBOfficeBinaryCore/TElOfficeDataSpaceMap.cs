using System;
using System.Collections.Generic;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>The \x06DataSpaces\DataSpaceMap stream (MS-OFFCRYPTO 2.1.6); it owns its entries.</summary>
	public class TElOfficeDataSpaceMap : TElOfficeBinaryObject
	{
		private readonly List<TElOfficeDataSpaceMapEntry> FEntries = new List<TElOfficeDataSpaceMapEntry>();

		public int Add(TElOfficeDataSpaceMapEntry Entry)
		{
			FEntries.Add(Entry);
			return FEntries.Count - 1;
		}

		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			GetBytes32(Stream, 8);
			GetBytes32(Stream, (uint)FEntries.Count);
			foreach (TElOfficeDataSpaceMapEntry E in FEntries)
				E.SaveToStream(Stream);
		}

		public override void Destroy()
		{
			foreach (TElOfficeDataSpaceMapEntry E in FEntries)
				E.Free();
			FEntries.Clear();
			base.Destroy();
		}
	}
}
