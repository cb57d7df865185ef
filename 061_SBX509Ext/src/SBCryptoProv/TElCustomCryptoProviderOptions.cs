using System;
using System.Runtime.InteropServices;

namespace SBCryptoProv
{
	/// <summary>
	/// Settings shared by all crypto providers; descendants add their own and extend Init and
	/// Assign.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElCustomCryptoProviderOptions
	{
		protected internal int FMaxPublicKeySize;
		protected internal bool FStoreKeys;

		/// <summary>
		/// Defaults: keys are tracked by the provider, public keys of any size are accepted (0 sets no limit).
		/// </summary>
		protected internal virtual void Init()
		{
			FMaxPublicKeySize = 0;
			FStoreKeys = true;
		}

		public TElCustomCryptoProviderOptions()
		{
			Init();
		}

		public virtual void Assign(TElCustomCryptoProviderOptions Options)
		{
			FMaxPublicKeySize = Options.FMaxPublicKeySize;
			FStoreKeys = Options.FStoreKeys;
		}

		public int MaxPublicKeySize
		{
			get { return FMaxPublicKeySize; }
			set { FMaxPublicKeySize = value; }
		}

		public bool StoreKeys
		{
			get { return FStoreKeys; }
			set { FStoreKeys = value; }
		}
	}
}
