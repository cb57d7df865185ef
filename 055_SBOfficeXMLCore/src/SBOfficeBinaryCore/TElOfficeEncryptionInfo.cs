using System;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>The version header of the EncryptionInfo stream; the handler writes the rest after it.</summary>
	public class TElOfficeEncryptionInfo : TElOfficeBinaryObject
	{
		public TSBOfficeVersion EncryptionVersionInfo;

		public override void LoadFromStream(Stream Stream)
		{
			EncryptionVersionInfo.Major = ReadUInt16(Stream);
			EncryptionVersionInfo.Minor = ReadUInt16(Stream);
		}

		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			WriteVersion(Stream, EncryptionVersionInfo);
		}
	}
}
