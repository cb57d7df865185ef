using System;
using System.Runtime.InteropServices;
namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// Implements methods and properties common to all built-in crypto provider keys.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElBuiltInCryptoKey : SBCryptoProv.TElCustomCryptoKey
	{
		protected int FMode;
		protected byte[] FIV;
		protected byte[] FValue;
		protected override int GetMode() { return FMode; }
		protected override void SetMode(int Value) { FMode = Value; }
		protected override byte[] GetIV() { return FIV; }
		/// <summary>
		/// The IV is copied on set, so later changes to the caller's array do not reach the key;
		/// the getter returns the stored array itself, not a copy.
		/// </summary>
		protected override void SetIV(byte[] Value) { FIV = SBUtils.__Global.CloneArray( Value ); }
		protected override byte[] GetValue() { return FValue; }
		/// <summary>
		/// Same copy-on-set rule as the IV; callers that change the returned array change the key's
		/// value.
		/// </summary>
		protected override void SetValue(byte[] Value) { FValue = SBUtils.__Global.CloneArray( Value ); }
		/// <summary>
		/// Resets the key.
		/// </summary>
		public override void Reset() {}
		/// <summary>
		/// Changes the key's algorithm.
		/// </summary>
		public override void ChangeAlgorithm(int Algorithm) 
		{ 
			// Built-in keys have a fixed algorithm; every call throws.
			throw new SBCryptoProv.EElCryptoProviderError("The algorithm cannot be changed"); 
		}
		/// <summary>
		/// Prepares the key for encryption or decryption.
		/// </summary>
		public override void PrepareForEncryption(bool MultiUse = false) 
		{ 
			// Built-in keys need no preparation step and throw if one is asked for.
			throw new EElBuiltInCryptoProviderError("Unsupported operation"); 
		}
		/// <summary>
		/// Prepares the key for signing or verification.
		/// </summary>
		public override void PrepareForSigning(bool MultiUse = false) 
		{ 
			throw new EElBuiltInCryptoProviderError("Unsupported operation"); 
		}
		/// <summary>
		/// Cancels the key preparation.
		/// </summary>
		public override void CancelPreparation() {}
		/// <summary>
		/// Built-in keys run synchronously, so there is never a finished asynchronous operation to
		/// report.
		/// </summary>
		public override bool AsyncOperationFinished() { return false; }
		/// <summary>
		/// Returns a metaclass.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass() { return MetaClass.instance; }
		/// <summary>
		/// Basic constructor for the class
		/// </summary>
		public TElBuiltInCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) 
			: base(CryptoProvider)
		{
		}
		[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBCryptoProv.TElCustomCryptoKey.MetaClass
		{
			internal static readonly MetaClass instance;
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance { get { return instance; } }
			static MetaClass()
			{
				instance = new MetaClass();
			}
			public override Type ActualType { get { return typeof(TElBuiltInCryptoKey); } }
			public override object 
				@new( SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				// Abstract built-in key; concrete keys must supply their own metaclass to be
				// created this way.
				throw new Exception("Abstract Class");
			}
		}
	}
}
