using System;
using System.Runtime.InteropServices;
namespace SBHashFunction
{
	/// <summary>
	/// Defines the key material for HMAC hash functions.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElHMACKeyMaterial : SBCustomCrypto.TElKeyMaterial
	{
		/// <summary>
		/// The key is created by or handed to a provider and is given back to its own provider on
		/// disposal, which may differ from FCryptoProvider.
		/// </summary>
		internal SBCryptoProv.TElCustomCryptoKey FKey;
		internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		internal bool FDisposed;
		internal byte[] GetKey() { return FKey.Value; }
		internal void SetKey( byte[] Value ) { FKey.Value = Value; }
		/// <summary>
		/// Runs at most once; FDisposed is set even when not disposing, and base.Dispose always
		/// runs through the finally block.
		/// </summary>
		protected override void Dispose( bool Disposing )
		{
			if( !FDisposed )
			{
				try
				{
					if( Disposing )
					{
						// A key is only released on explicit disposal; on the finalizer path it is
						// left alone.
						if( FKey != null )
							FKey.CryptoProvider.ReleaseKey(
								ref FKey);
						GC.SuppressFinalize( this );
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov = null)
		{
			if (Prov == null)
				Prov = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			// With no provider given, the default provider creates the key, so disposal releases
			// it there.
			FKey = Prov.CreateKey(29448, 0, (SBRDN.TElRelativeDistinguishedName)null);
			FCryptoProvider = Prov;
			FDisposed = false;
		}

		public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProvider Prov = null)
		{
			// With no provider given, the key's own provider is used, keeping the pair consistent.
			if (Prov == null)
				Prov = Key.CryptoProvider;
			FKey = Key;
			FCryptoProvider = Prov;
			FDisposed = false;
		}

		/// <summary>
		/// Represents the key assigned to the HMAC key material.
		/// </summary>
		public byte[] Key
		{
			get { return GetKey(); }
			set { SetKey(value); }
		}
		/// <summary>
		/// Represents the crypto provider assigned to the HMAC key material.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
		}
	}
}
