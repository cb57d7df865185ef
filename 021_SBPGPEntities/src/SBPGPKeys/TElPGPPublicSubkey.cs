namespace SBPGPKeys
{
	/// <summary>
	/// A subkey of a public key, with its binding signatures.
	/// </summary>
	public class TElPGPPublicSubkey : TElPGPCustomPublicKey
	{
		protected internal TElPGPPublicKey FOwner;

		public TElPGPPublicKey PublicKey
		{
			get { return FOwner; }
		}
	}
}
