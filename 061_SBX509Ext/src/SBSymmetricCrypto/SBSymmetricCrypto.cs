/*
 * Declares the symmetric-crypto error type and TElDESSymmetricCrypto. Each TElDESSymmetricCrypto
 * constructor passes through to TElSymmetricCrypto, and the algorithm ID defaults to 0x7002 when
 * none is given. The nested MetaClass is a single shared factory. Each @new overload calls the
 * matching constructor, so code holding only the metaclass can create instances.
 */
using System;
using SBUtils;
using SBConstants;
using SBCryptoProv;

namespace SBSymmetricCrypto
{
	// -------------------------------------------------------------------------

	public class EElSymmetricCryptoError : ESecureBlackboxError
	{
		public EElSymmetricCryptoError(string Message) : base(Message)
		{
		}

		// -------------------------------------------------------------------------

		public EElSymmetricCryptoError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
	}

	// -------------------------------------------------------------------------

	public class TElDESSymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// The base is given ID 0x7002, the default mode and no provider.
		/// </summary>
		public TElDESSymmetricCrypto() : base(0x7002, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}

		public TElDESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null) : base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElDESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null) : base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor above, not this one.
		/// This overload calls the base constructor without an ID and then sets FAlgID, so both
		/// paths end with 0x7002.
		/// </summary>
		public TElDESSymmetricCrypto(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null) : base(Mode, CryptoProvider)
		{
			FAlgID = 0x7002;
		}

		/// <summary>
		/// Returns the DES metaclass rather than the base class's, so factory calls create this
		/// type.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		// -------------------------------------------------------------------------

		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			internal static readonly MetaClass instance;

			protected internal MetaClass()
			{
			}

			/// <summary>
			/// The static constructor creates the shared instance before its first use.
			/// </summary>
			static MetaClass()
			{
				instance = new MetaClass();
			}

			public static MetaClass Instance
			{
				get {
					return instance;
				}
			}

			public override Type ActualType
			{
				get {
					return typeof(TElDESSymmetricCrypto);
				}
			}

			public override object @new(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElDESSymmetricCrypto(Mode, CryptoProvider);
			}

			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElDESSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElDESSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			public override object @new()
			{
				return new TElDESSymmetricCrypto();
			}
		}
	}
}
