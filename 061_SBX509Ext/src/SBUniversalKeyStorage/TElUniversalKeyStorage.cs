using SBUtils;
using SBCryptoProv;
using SBStringList;

namespace SBUniversalKeyStorage
{
	/// <summary>
	/// A storage over a crypto provider's key container (a token or a card): setting
	/// CryptoProvider loads the certificates the container holds.
	/// </summary>
	public partial class TElUniversalKeyStorage : SBCustomCertStorage.TElMemoryCertStorage
	{
		protected internal TElCustomCryptoProvider FCryptoProvider;

		/// <summary>
		/// Reads every certificate object of the provider's (single, unnamed) key container.
		/// </summary>
		protected internal void LoadFromProvider()
		{
			Clear();
			if (FCryptoProvider == null)
				return;
			TElCustomCryptoKeyContainer Container = FCryptoProvider.OpenKeyContainer("", TSBKeyContainerAccessMode.acOpenExisting, true, null);
			TElStringList Handles = new TElStringList();
			try
			{
				Container.ListObjects(Handles, SBCryptoProv.__Global.SB_OBJTYPE_X509CERTIFICATE, "", null);
				for (int i = 0; i < Handles.Count; i++)
				{
					TElCustomCryptoObject Obj = Container.AcquireObject(Handles[i], null);
					if (Obj == null)
						continue;
					try
					{
						SBX509.TElX509Certificate Cert = new SBX509.TElX509Certificate(null);
						try
						{
							Cert.LoadFromBuffer(Obj.GetData());
							Add(Cert, false);
						}
						finally
						{
							Cert.Free();
						}
					}
					finally
					{
						Container.ReleaseObject(ref Obj);
					}
				}
			}
			finally
			{
				object Tmp = Handles;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FCryptoProvider.ReleaseKeyContainer(ref Container);
			}
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set { FCryptoProvider = value; LoadFromProvider(); }
		}
	}
}
