using System;
using System.IO;
using System.Text;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>The EncryptionTransformInfo after a transform's header (MS-OFFCRYPTO 2.1.9): cipher name, block size, mode.</summary>
	public class TElOfficeEncryptionTransformInfo : TElOfficeBinaryObject
	{
		public string EncryptionName = "";
		public uint EncryptionBlockSize;
		public uint CipherMode;

		/// <summary>The name is a UTF-8-LP-P4 string; a reserved zero follows the mode.</summary>
		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			byte[] Name = Encoding.UTF8.GetBytes(EncryptionName ?? "");
			GetBytes32(Stream, (uint)Name.Length);
			Stream.Write(Name, 0, Name.Length);
			Stream.Write(new byte[3], 0, (4 - Name.Length % 4) % 4);
			GetBytes32(Stream, EncryptionBlockSize);
			GetBytes32(Stream, CipherMode);
			GetBytes32(Stream, 0);
		}
	}
}
