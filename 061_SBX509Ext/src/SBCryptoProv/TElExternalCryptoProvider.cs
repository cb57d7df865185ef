using System;
using System.Runtime.InteropServices;

namespace SBCryptoProv
{
	/// <summary>
	/// The base class of the providers that work through an outside module or device (PKCS#11, smart cards, the OS).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElExternalCryptoProvider : TElCustomCryptoProvider
	{
		public TElExternalCryptoProvider() : base()
		{
		}

		public TElExternalCryptoProvider(TElCustomCryptoProviderOptions Options) : base(Options)
		{
		}

		public override TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return TElExternalCryptoProvider.MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElCustomCryptoProvider.MetaClass
		{
			internal static new readonly MetaClass instance;

			protected internal MetaClass()
			{
			}

			public static new MetaClass Instance { get { return instance; } }

			static MetaClass()
			{
				instance = new MetaClass();
			}

			public override Type ActualType { get { return typeof(TElExternalCryptoProvider); } }
		}
	}
}
