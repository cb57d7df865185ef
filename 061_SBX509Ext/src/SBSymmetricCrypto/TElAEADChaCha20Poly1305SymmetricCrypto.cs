using System;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// ChaCha20-Poly1305 (RFC 7539): a 32-byte key, a 12-byte Nonce, AAD and the 16-byte Tag
	/// (the tag to check on decryption; the one made on encryption). EncryptAEAD and
	/// DecryptAEAD run it.
	/// </summary>
	public class TElAEADChaCha20Poly1305SymmetricCrypto : TElSymmetricCrypto
	{
		protected internal byte[] FAAD = SBUtils.__Global.EmptyArray();
		protected internal byte[] FTag = SBUtils.__Global.EmptyArray();
		protected internal SBPoly1305.TSBPoly1305Mode FPoly1305Mode;

		public TElAEADChaCha20Poly1305SymmetricCrypto(int AlgID) : base(AlgID, TSBSymmetricCryptoMode.cmChaCha20Poly1305, null)
		{
		}

		public byte[] AAD { get { return SBUtils.__Global.CloneArray(FAAD); } set { FAAD = SBUtils.__Global.CloneArray(value); } }
		public byte[] Tag { get { return SBUtils.__Global.CloneArray(FTag); } set { FTag = SBUtils.__Global.CloneArray(value); } }
		public SBPoly1305.TSBPoly1305Mode Poly1305Mode { get { return FPoly1305Mode; } set { FPoly1305Mode = value; } }
	}
}
