namespace SBPGPKeys
{
	/// <summary>
	/// A secret subkey; PublicKey is its public half.
	/// </summary>
	public class TElPGPSecretSubkey : TElPGPCustomSecretKey
	{
		protected internal TElPGPPublicSubkey FPublicKey;

		public TElPGPPublicSubkey PublicKey
		{
			get { return FPublicKey; }
		}
	}
}
