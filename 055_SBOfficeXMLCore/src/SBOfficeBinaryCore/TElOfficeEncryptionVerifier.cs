using System;

namespace SBOfficeBinaryCore
{
	/// <summary>
	/// The EncryptionVerifier of standard encryption (MS-OFFCRYPTO 2.3.3): salt, encrypted verifier
	/// and its encrypted hash; the hash field's size on disk is ExpectedEncryptedVerifierHashSize.
	/// </summary>
	public class TElOfficeEncryptionVerifier
	{
		public byte[] Salt = new byte[0];
		public byte[] EncryptedVerifier = new byte[0];
		public uint VerifierHashSize;
		public byte[] EncryptedVerifierHash = new byte[0];
		public int ExpectedEncryptedVerifierHashSize = 32;
	}
}
