using System.Collections;
using SBCryptoProv;
using SBPublicKeyCrypto;

namespace SBUniversalKeyStorage
{
	/// <summary>
	/// The key side of the universal storage, as TElUniversalCertStorageEx uses it: keys made in
	/// the provider's key container (kept open) and certificates read back from it.
	/// </summary>
	public partial class TElUniversalKeyStorage
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			protected internal MetaClass() { }

			public virtual System.Type ActualType { get { return typeof(TElUniversalKeyStorage); } }

			public virtual object @new() { return new TElUniversalKeyStorage(); }
		}

		protected internal TElCustomCryptoKeyContainer FContainer;
		protected internal ArrayList FKeys = new ArrayList();

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		protected internal TElCustomCryptoKeyContainer Container
		{
			get
			{
				if (FContainer == null)
					FContainer = FCryptoProvider.OpenKeyContainer("", TSBKeyContainerAccessMode.acOpenExisting, false, null);
				return FContainer;
			}
		}

		/// <summary>
		/// Generates a key pair of the public-key Algorithm in the container (with KeyID as its
		/// ID when given); the private key, as key material, is the new key record. Its index.
		/// </summary>
		public int CreateKey(int Algorithm, int Bits, byte[] KeyID)
		{
			TElCPParameters Params = new TElCPParameters();
			if ((KeyID != null) && (KeyID.Length > 0))
				Params.Add(SBCryptoProv.__Global.SB_KEYPROP_ID, KeyID, 0);
			string Pub = "", Priv = "";
			Container.GenerateKeyPair(Algorithm, Bits, ref Pub, ref Priv, Params);
			TElCustomCryptoKey Key = Container.AcquireKey(Priv, null);
			if (Key == null)
				return -1;
			TElPublicKeyMaterial Material = (Algorithm == 29697) ? (TElPublicKeyMaterial)new TElRSAKeyMaterial(FCryptoProvider) : (Algorithm == 29698) ? (TElPublicKeyMaterial)new TElDSAKeyMaterial(FCryptoProvider) : new TElECKeyMaterial(FCryptoProvider);
			Material.FKey = Key;
			Material.KeyID = KeyID ?? SBUtils.__Global.EmptyArray();
			return FKeys.Add(Material);
		}

		public TElPublicKeyMaterial get_Keys(int Index)
		{
			return (TElPublicKeyMaterial)FKeys[Index];
		}

		public int KeyCount
		{
			get { return FKeys.Count; }
		}

		/// <summary>
		/// Reads the certificate object Handle of the container into the storage; its index.
		/// </summary>
		protected internal int CreateAndAddCertificateContext(string Handle)
		{
			TElCustomCryptoObject Obj = Container.AcquireObject(Handle, null);
			try
			{
				SBX509.TElX509Certificate Cert = new SBX509.TElX509Certificate(null);
				Cert.LoadFromBuffer(Obj.GetData());
				Add(Cert, false);
				return Count - 1;
			}
			finally
			{
				Container.ReleaseObject(ref Obj);
			}
		}

		public override void Destroy()
		{
			if (FContainer != null)
				FCryptoProvider.ReleaseKeyContainer(ref FContainer);
			base.Destroy();
		}
	}

	/// <summary>Raised by the universal storages; ErrorCode tells the cause (152067..).</summary>
	public class EElUniversalCertStorageError : SBUtils.ESecureBlackboxError
	{
		public EElUniversalCertStorageError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}
	}
}
