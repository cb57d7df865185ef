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

		/// <summary>
		/// Whether Source holds the same public key; a key class that can compare its values
		/// overrides this.
		/// </summary>
		public virtual bool Matches(TElCustomCryptoKey Source, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			return Equals(Source, true, Params);
		}

		/// The key's handle in its key container, its container, and the attributes kept there.
		protected internal virtual string GetKeyHandle() { return ""; }
		protected internal virtual TElCustomCryptoKeyContainer GetKeyContainer() { return null; }
		public virtual byte[] GetKeyAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null) { Protected = false; return Default; }
		public virtual void SetKeyAttribute(byte[] AttrID, byte[] AttrValue, bool Protected) { }

		/// Stores the key in its container, reloads it from there, or writes changes back.
		public virtual void Persistentiate(SBRDN.TElRelativeDistinguishedName Params = null) { }
		public virtual void Update(SBRDN.TElRelativeDistinguishedName Params = null) { }
		public virtual void Commit(SBRDN.TElRelativeDistinguishedName Params = null) { }
	}
}
