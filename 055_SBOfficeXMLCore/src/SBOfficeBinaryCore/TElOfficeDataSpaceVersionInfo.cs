using System;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>The \x06DataSpaces\Version stream (MS-OFFCRYPTO 2.1.5): feature name and reader, updater and writer versions 1.0.</summary>
	public class TElOfficeDataSpaceVersionInfo : TElOfficeBinaryObject
	{
		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			TSBOfficeVersion V;
			V.Major = 1;
			V.Minor = 0;
			WriteUnicodeLPP4(Stream, "Microsoft.Container.DataSpaces");
			WriteVersion(Stream, V);
			WriteVersion(Stream, V);
			WriteVersion(Stream, V);
		}
	}
}
