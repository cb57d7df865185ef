namespace SBMessages
{
	public partial class TElMessageDecryptor
	{
		protected int FDecryptionOptions;

		/// <summary>The caller's decryption options, kept with the decryptor; none changes how it decrypts.</summary>
		public int DecryptionOptions { get { return FDecryptionOptions; } set { FDecryptionOptions = value; } }
	}
}
