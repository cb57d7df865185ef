using System;
using System.IO;
using System.Text;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>A TransformInfoHeader (MS-OFFCRYPTO 2.1.8): transform type, id, name and versions.</summary>
	public class TElOfficeTransformInfoHeader : TElOfficeBinaryObject
	{
		public uint TransformType;
		public string TransformID = "";
		public string TransformName = "";
		public TSBOfficeVersion ReaderVersion;
		public TSBOfficeVersion UpdaterVersion;
		public TSBOfficeVersion WriterVersion;

		/// <summary>TransformLength counts the bytes before TransformName: itself, the type and the id.</summary>
		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			int IdLength = Encoding.Unicode.GetByteCount(TransformID ?? "");
			GetBytes32(Stream, (uint)(12 + IdLength + (4 - IdLength % 4) % 4));
			GetBytes32(Stream, TransformType);
			WriteUnicodeLPP4(Stream, TransformID);
			WriteUnicodeLPP4(Stream, TransformName);
			WriteVersion(Stream, ReaderVersion);
			WriteVersion(Stream, UpdaterVersion);
			WriteVersion(Stream, WriterVersion);
		}
	}
}
