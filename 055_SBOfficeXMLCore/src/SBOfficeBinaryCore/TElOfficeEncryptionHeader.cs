using System;

namespace SBOfficeBinaryCore
{
	/// <summary>The EncryptionHeader of standard encryption (MS-OFFCRYPTO 2.3.2): cipher, hash, key size and provider.</summary>
	public class TElOfficeEncryptionHeader
	{
		public uint Flags;
		public uint SizeExtra;
		public uint AlgID;
		public uint AlgIDHash;
		public uint KeySize;
		public uint ProviderType;
		public string CSPName = "";
	}
}
