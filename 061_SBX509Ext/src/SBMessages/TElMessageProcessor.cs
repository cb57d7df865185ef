using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBMessages
{
	/// <summary>
	/// The base of the PKCS#7 message processors (signer, verifier, encryptor, decryptor): the
	/// error text of the last operation, progress reporting and the crypto provider to use.
	/// </summary>
	[ToolboxItem(false)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMessageProcessor : Component
	{
		protected bool FDisposed;
		protected string FErrorInfo;
		protected TSBProgressEvent FOnProgress;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		protected TElCustomCryptoProvider FCryptoProvider;

		public TElMessageProcessor(Component AOwner) : base()
		{
			FErrorInfo = "";
		}

		public TElMessageProcessor() : this(null)
		{
		}

		protected override void Dispose(bool Disposing)
		{
			FDisposed = true;
			base.Dispose(Disposing);
		}

		public string ErrorInfo
		{
			get { return FErrorInfo; }
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set { FCryptoProvider = value; }
		}

		public event TSBProgressEvent OnProgress
		{
			add { FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value); }
			remove { FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value); }
		}
	}
}
