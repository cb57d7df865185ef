using System;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>
	/// The body of a standard-encryption EncryptionInfo stream after its version (MS-OFFCRYPTO
	/// 2.3.4.5): flags, header size, EncryptionHeader, EncryptionVerifier.
	/// </summary>
	public class TElOfficeEncryptionInfoV2 : TElOfficeBinaryObject
	{
		public uint EncryptionHeaderFlags;
		public TElOfficeEncryptionHeader EncryptionHeader = new TElOfficeEncryptionHeader();
		public TElOfficeEncryptionVerifier EncryptionVerifier = new TElOfficeEncryptionVerifier();

		private static byte[] Read(Stream Stream, int Count)
		{
			byte[] B = new byte[Count];
			if (Count < 0 || Stream.Read(B, 0, Count) != Count)
				throw new EElOfficeReadError(733954, "Failed to read value");
			return B;
		}

		public override void LoadFromStream(Stream Stream)
		{
			EncryptionHeaderFlags = ReadUInt32(Stream);
			uint HeaderSize = ReadUInt32(Stream);
			TElOfficeEncryptionHeader H = EncryptionHeader;
			H.Flags = ReadUInt32(Stream);
			H.SizeExtra = ReadUInt32(Stream);
			H.AlgID = ReadUInt32(Stream);
			H.AlgIDHash = ReadUInt32(Stream);
			H.KeySize = ReadUInt32(Stream);
			H.ProviderType = ReadUInt32(Stream);
			ReadUInt32(Stream);
			ReadUInt32(Stream);
			byte[] Name = Read(Stream, (int)HeaderSize - 32);
			H.CSPName = System.Text.Encoding.Unicode.GetString(Name).TrimEnd('\0');
			TElOfficeEncryptionVerifier V = EncryptionVerifier;
			V.Salt = Read(Stream, (int)ReadUInt32(Stream));
			V.EncryptedVerifier = Read(Stream, 16);
			V.VerifierHashSize = ReadUInt32(Stream);
			V.EncryptedVerifierHash = Read(Stream, V.ExpectedEncryptedVerifierHashSize);
		}

		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			TElOfficeEncryptionHeader H = EncryptionHeader;
			MemoryStream Header = new MemoryStream();
			foreach (uint U in new uint[] { H.Flags, H.SizeExtra, H.AlgID, H.AlgIDHash, H.KeySize, H.ProviderType, 0, 0 })
				GetBytes32(Header, U);
			WriteUnicodeStringPtr(Header, H.CSPName);
			GetBytes32(Stream, EncryptionHeaderFlags);
			GetBytes32(Stream, (uint)Header.Length);
			Header.WriteTo(Stream);
			TElOfficeEncryptionVerifier V = EncryptionVerifier;
			GetBytes32(Stream, (uint)V.Salt.Length);
			Stream.Write(V.Salt, 0, V.Salt.Length);
			Stream.Write(V.EncryptedVerifier, 0, V.EncryptedVerifier.Length);
			GetBytes32(Stream, V.VerifierHashSize);
			Stream.Write(V.EncryptedVerifierHash, 0, V.EncryptedVerifierHash.Length);
		}
	}
}
