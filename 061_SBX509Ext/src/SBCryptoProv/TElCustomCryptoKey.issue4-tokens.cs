namespace SBCryptoProv
{
	public abstract partial class TElCustomCryptoKey
	{
		/// <summary>
		/// Whether Source holds the same key (with PublicOnly, the same public part); a key class
		/// that can compare its values overrides this.
		/// </summary>
		public virtual bool Equals(TElCustomCryptoKey Source, bool PublicOnly, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			return Source == this;
		}
	}
}
