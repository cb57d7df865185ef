/*
 * Binds TElSymmetricCrypto to algorithm ID 28691 for CAST128, and supplies a nested MetaClass
 * singleton that acts as a factory. Code holding a TElSymmetricCrypto.MetaClass can call its @new
 * overloads to create this type without naming it. Each overload forwards to the matching
 * constructor.
 */
using System;
using System.Runtime.InteropServices;

using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// Symmetric cryptoprovider for the CAST128(CAST5) algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCAST128SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Passes ID 28691, the default mode and no crypto provider to the base constructor.
		/// </summary>
		public TElCAST128SymmetricCrypto() : base(28691, TSBSymmetricCryptoMode.cmDefault, (SBCryptoProv.TElCustomCryptoProvider) null)
		{
		}
		/// <summary>
		/// The base constructor here takes no ID, so FAlgID is set to 28691 only after it returns.
		/// </summary>
		public TElCAST128SymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28691;
		}
		/// <summary>
		/// Passes the caller's AlgID through unchanged, so a different ID than 28691 can be used.
		/// </summary>
		public TElCAST128SymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		/// <summary>
		/// Identifies the algorithm by OID bytes, passed unchanged to the base constructor.
		/// </summary>
		public TElCAST128SymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		/// <summary>
		/// Returns the shared singleton, so every instance reports the same MetaClass object.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElSymmetricCrypto.MetaClass
		{
			/// <summary>
			/// Created once by the static constructor below and never replaced.
			/// </summary>
			internal static readonly MetaClass instance;
			
			protected internal MetaClass()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Same as constructing with a mode and provider directly, so FAlgID ends up as 28691.
			/// </summary>
			public override object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Lets callers holding only the metaclass find the concrete type it creates.
			/// </summary>
			public override Type ActualType
			{
				get
				{
					return typeof(TElCAST128SymmetricCrypto);
				}
			}
			
			public override object @new()
			{
				return new TElCAST128SymmetricCrypto();
			}
			static MetaClass()
			{
				instance = new MetaClass();
			}
		}
		
	}
	
}
