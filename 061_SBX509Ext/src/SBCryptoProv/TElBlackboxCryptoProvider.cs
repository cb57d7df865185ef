using System;
using System.Runtime.InteropServices;

namespace SBCryptoProv
{
	/// <summary>
	/// The base class of the providers implemented inside the library itself (the built-in one).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElBlackboxCryptoProvider : TElCustomCryptoProvider
	{
		public TElBlackboxCryptoProvider() : base()
		{
		}

		public TElBlackboxCryptoProvider(TElCustomCryptoProviderOptions Options) : base(Options)
		{
		}

		public override TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return TElBlackboxCryptoProvider.MetaClass.instance;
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

			public override Type ActualType { get { return typeof(TElBlackboxCryptoProvider); } }
		}
	}
}
