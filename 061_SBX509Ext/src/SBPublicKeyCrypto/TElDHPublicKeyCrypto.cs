/*
 * Runs Diffie-Hellman as an encryption-style operation through a crypto provider. The Init methods
 * check the key material and open a provider context, using the same algorithm constant that
 * IsAlgorithmSupported(int) accepts. The Update methods append provider output to the shared
 * FSpool buffer. The Final methods flush the provider, hand the whole buffer to WriteToOutput and
 * release the context, so calls must go Init, any number of Updates, then Final. Signing is
 * refused, and the nested MetaClass singleton works as a factory and reports name and supported
 * algorithms.
 */
using System;
using System.Runtime.InteropServices;
namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Represents a public key cryptography protocol based on Diffie-Hellman algorithm.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDHPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Holds output gathered across the Update and Final calls; each Init empties it, so an
		/// operation never carries bytes over from the previous one.
		/// </summary>
		protected internal byte[] FSpool;
		protected internal TSBDHPublicKeyCryptoType FCryptoType;
		protected internal override bool GetSupportsEncryption() { return true; }
		protected internal override bool GetSupportsSigning() { return false; }
		/// <summary>
		/// The call is ignored while FBusy is set, so the material cannot change during an
		/// operation; any material that is not TElDHKeyMaterial is rejected.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return ;
			if (!(Material is TElDHKeyMaterial))
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Bad key material");
			FKeyMaterial = Material;
		}
		protected internal override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Bad key material");
			// Check that KeyMaterial contains a public key.
			if (!(FKeyMaterial.PublicKey))
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Bad key material");
			// Empties the spool before a new context is opened.
			SBUtils.__Global.SetLength(
				ref FSpool, (int)0);
			SBRDN.TElRelativeDistinguishedName LParams;
			LParams = (SBRDN.TElRelativeDistinguishedName)new SBRDN.TElRelativeDistinguishedName();
            try
            {
                // LParams is passed to AdjustContextProps before the provider receives it.
                AdjustContextProps(LParams);
                FContext = GetSuitableCryptoProvider().EncryptInit(29703, 0, FKeyMaterial.FKey, LParams, null, null);
			}
			finally
			{
				{
					// The temporary goes through an object variable because FreeAndNil takes a ref
					// object; being in finally, this runs even when EncryptInit throws.
					object ParamsObj = LParams;SBUtils.__Global.FreeAndNil(ref ParamsObj);LParams=ParamsObj as SBRDN.TElRelativeDistinguishedName;
				}
			}
		}
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int Spool;
			int Olen;
			byte[] Dummy = null;
			SBCryptoProv.TElCustomCryptoProvider LCryptoProv;
			LCryptoProv = GetSuitableCryptoProvider();
			Olen = 0;
			// First pass, with a null buffer and offset zero, only asks the provider for the
			// output size, returned in Olen.
			LCryptoProv.EncryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref Olen, null, null, null);
			var SpoolArr = FSpool;
			int SpoolLen;
			if (SpoolArr != null)
				SpoolLen = (int)SpoolArr.Length;
			else
			SpoolLen = (int)0;
			Spool = SpoolLen;
			// Grows the spool by that size and keeps earlier output, e.g. 10 spooled bytes plus an
			// estimate of 64 give 74.
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			// Second pass writes at offset Spool, and Olen comes back as the bytes actually
			// written.
			LCryptoProv.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, Spool, ref Olen, null, null, null);
			// Trims to the real size: if only 32 of the 64 bytes were written, the 74-byte spool
			// shrinks to 42.
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
		}
		protected internal override void EncryptFinal()
		{
			byte[] Dummy = null;
			int Olen;
			int Spool;
			SBCryptoProv.TElCustomCryptoProvider LCryptoProv;
			LCryptoProv = GetSuitableCryptoProvider();
			Olen = 0;
			// Uses the same query, grow, write and trim steps as EncryptUpdate for whatever the
			// provider still holds.
			LCryptoProv.EncryptFinal(FContext, ref Dummy, 0, ref Olen, null, null, null);
			var SpoolArr = FSpool;
			int SpoolLen;
			if (SpoolArr != null)
				SpoolLen = (int)SpoolArr.Length;
			else
			SpoolLen = (int)0;
			Spool = SpoolLen;
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			LCryptoProv.EncryptFinal(FContext, ref FSpool, Spool, ref Olen, null, null, null);
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			// Only here is the whole spool, including all earlier Update output, emitted.
			WriteToOutput(FSpool, 0, 
				(FSpool != null ? FSpool.Length : 0));
			// The context is released after the output is written, so another Init is needed
			// before further use.
			FContext.CryptoProvider.ReleaseCryptoContext(
				ref FContext);
		}
		protected internal override void DecryptInit()
		{
			// Check if the key material is fine
			if (FKeyMaterial == null)
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Bad key material");
				SBUtils.__Global.SetLength(
				ref FSpool, (int)0);
			SBRDN.TElRelativeDistinguishedName LParams;
			LParams = (SBRDN.TElRelativeDistinguishedName)new SBRDN.TElRelativeDistinguishedName();
            try
            {
                AdjustContextProps(LParams);
                // Opens a decryption context with the same algorithm constant and the key held by
                // the key material; LParams is freed in finally as in EncryptInit.
                FContext = GetSuitableCryptoProvider().DecryptInit(29703, 0, FKeyMaterial.FKey, LParams, null, null);
			}
			finally
			{
				{
					object ParamsObj = LParams;SBUtils.__Global.FreeAndNil(ref ParamsObj);LParams=ParamsObj as SBRDN.TElRelativeDistinguishedName;
				}
			}
		}
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int Spool;
			int Olen;
			byte[] Dummy = null;
			SBCryptoProv.TElCustomCryptoProvider LCryptoProv;
			LCryptoProv = GetSuitableCryptoProvider();
			Olen = 0;
			// Decryption output is spooled with the same two-pass size query, grow, write and trim
			// steps as EncryptUpdate.
			LCryptoProv.DecryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref Olen, null, null, null);
			var SpoolArr = FSpool;
			int SpoolLen;
			if (SpoolArr != null)
				SpoolLen = (int)SpoolArr.Length;
			else
			SpoolLen = (int)0;
			Spool = SpoolLen;
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			LCryptoProv.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, Spool, ref Olen, null, null, null);
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
		}
		protected internal override void DecryptFinal()
		{
			byte[] Dummy = null;
			int Olen;
			int Spool;
			SBCryptoProv.TElCustomCryptoProvider LCryptoProv;
			LCryptoProv = GetSuitableCryptoProvider();
			Olen = 0;
			LCryptoProv.DecryptFinal(FContext, ref Dummy, 0, ref Olen, null, null, null);
			var SpoolArr = FSpool;
			int SpoolLen;
			if (SpoolArr != null)
				SpoolLen = (int)SpoolArr.Length;
			else
			SpoolLen = (int)0;
			Spool = SpoolLen;
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			LCryptoProv.DecryptFinal(FContext, ref FSpool, Spool, ref Olen, null, null, null);
			SBUtils.__Global.SetLength(
				ref FSpool, Spool + Olen);
			// As in EncryptFinal, the spool is written out whole and the context is then released.
			WriteToOutput(FSpool, 0, 
				(FSpool != null ? FSpool.Length : 0));
			FContext.CryptoProvider.ReleaseCryptoContext(
				ref FContext);
		}
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, SBPublicKeyCrypto.TSBPublicKeyOperation Operation)
		{
			int Result;
			// Signing and verification are refused before the key material is checked, matching
			// GetSupportsSigning.
			if ((Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerify) 
				|| (Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign))
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Algorithm does not support signing");
			if (!(KeyMaterial is TElDHKeyMaterial))
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Bad key material");
			// Bits >> 3 turns key bits into bytes; a 2048-bit key gives 256, so encrypt or decrypt
			// input longer than 256 bytes is rejected.
			if (((Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoEncrypt) 
				|| (Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoDecrypt)) 
					&& (InSize > (FKeyMaterial.Bits >> 3)))
				throw (EElPublicKeyCryptoError)new EElPublicKeyCryptoError("Input is too long");
			// The estimate is the key size in bytes whatever the input size, e.g. 256 for a
			// 2048-bit key.
			Result = (FKeyMaterial.Bits >> 3);
			return Result;
		}
		protected internal void SetCryptoType( SBPublicKeyCrypto.TSBDHPublicKeyCryptoType Value )
		{
			// Like SetKeyMaterial, a change made during an operation is silently dropped.
			if (FBusy)
				return ;
			FCryptoType = Value;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TElDHPublicKeyCrypto() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			// New instances start with the raw crypto type.
			FCryptoType = TSBDHPublicKeyCryptoType.dhpktRaw;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public TElDHPublicKeyCrypto(byte[] OID, 
			SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			: this(CryptoProvider)
		{
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public TElDHPublicKeyCrypto(int Alg, 
			SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			: this(CryptoProvider)
		{
		}
		public override TElPublicKeyCrypto.MetaClass GetMetaClass() { return MetaClass.instance; }
		/// <summary>
		/// These static helpers forward to the MetaClass singleton, so queries need no instance.
		/// </summary>
		protected internal static string GetDescription() { return MetaClass.instance.GetDescription(); }
		protected internal static string GetName() { return MetaClass.instance.GetName(); }
		protected internal static bool IsAlgorithmSupported(byte[] OID) { return MetaClass.instance.IsAlgorithmSupported(OID); }
		protected internal static bool IsAlgorithmSupported(int Alg) { return MetaClass.instance.IsAlgorithmSupported(Alg); }
		public TSBDHPublicKeyCryptoType CryptoType
		{
			get { return FCryptoType; }
			set { SetCryptoType(value); }
		}
		[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass
		{
			internal static readonly MetaClass instance;
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance { get { return instance; } }
			/// <summary>
			/// The static constructor builds the single shared instance that GetMetaClass and
			/// Instance return.
			/// </summary>
			static MetaClass()
			{
				instance = new MetaClass();
			}
			public override Type ActualType { get { return typeof(TElDHPublicKeyCrypto); } }
			public override object 
				@new()
			{
				return new TElDHPublicKeyCrypto();
			}
			public override object 
				@new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElDHPublicKeyCrypto(Alg, CryptoProvider);
			}
			public override object 
				@new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElDHPublicKeyCrypto(OID, CryptoProvider);
			}
			public override object 
				@new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDHPublicKeyCrypto(CryptoProvider);
			}
			protected internal override string GetDescription() 
			{ 
				return "Implements base DH key exchange functionality";
			}
			protected internal override string GetName() { return "DH"; }
			protected internal override bool IsAlgorithmSupported(byte[] OID) 
			{ 
				// No OID is recognised; only the integer check below can succeed.
				return false;
			}
			protected internal override bool IsAlgorithmSupported(int Alg) 
			{ 
				// Accepts only the constant that EncryptInit and DecryptInit pass to the provider.
				return (Alg == 29703);
			}
		}
	}
}
