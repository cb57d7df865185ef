/*
 * Runs RC4 as a byte-wise stream cipher on the built-in symmetric crypto base. SetKeyMaterial
 * checks the key length before the base stores the key. InitializeEncryption or
 * InitializeDecryption then builds the shared FContext from that key and can drop a set number of
 * leading keystream bytes. EncryptBlock and DecryptBlock advance that same context on every call.
 * The nested MetaClass singleton creates instances and answers capability queries, and the static
 * helpers forward to it.
 */
using SBSymmetricCrypto;
using System;
using SBUtils;
using SBMath;
using SBStrUtils;
using SBDES;
using SBConstants;
using SBRandom;
using SBSHA2;
using SBRC4;
using SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
	public class TElBuiltInRC4SymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Number of keystream bytes dropped right after the context is built. Only the Initialize
		/// methods read it, so it must be set before they are called. The integer-ID constructor
		/// sets it to zero, which skips nothing.
		/// </summary>
		protected int FSkipKeyStreamBytes;
		
		/// <summary>
		/// RC4 state shared by the Initialize and block methods. Each Encrypt or Decrypt call
		/// advances it, so chunks must arrive in stream order, and re-initializing restarts the
		/// keystream.
		/// </summary>
		protected SBRC4.TRC4Context FContext;
		
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Rejects a missing key and any length outside 1 to 32 bytes before the base stores
			// it. For example, a 40-byte key throws, while a 16-byte key (the MetaClass default)
			// is accepted.
			if ((Material.Value == null) || (Material.Value.Length < 1) ||
				(Material.Value.Length > 32))
				throw new EElSymmetricCryptoError("Invalid key material");

			base.SetKeyMaterial(Material);
		}
		
		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			// The input is copied into a zero-based buffer of exactly Size bytes because the RC4
			// routine works from index 0 for a given length. The result is then copied back out at
			// OutIndex.
			byte[] TmpBuf = null;
		    SBUtils.__Global.SetLength(ref TmpBuf, Size);

		    byte[] TmpBuf2 = null;
            SBUtils.__Global.SetLength(ref TmpBuf2, Size);
            
			SBUtils.__Global.Move(Buffer, Index, TmpBuf, 0, Size);
			SBRC4.__Global.Encrypt(ref FContext, TmpBuf, ref TmpBuf2, (uint)Size);
			SBUtils.__Global.Move(TmpBuf2, 0, OutBuffer, OutIndex, Size);
		}

        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
        {
            // Follows the same copy-in, transform, copy-out path as EncryptBlock. RC4 applies the
            // same keystream either way, so what matters is the context state and the order of
            // calls.
            byte[] TmpBuf = null;
            SBUtils.__Global.SetLength(ref TmpBuf, Size);

            byte[] TmpBuf2 = null;
            SBUtils.__Global.SetLength(ref TmpBuf2, Size);

            SBUtils.__Global.Move(Buffer, Index, TmpBuf, 0, Size);
		    SBRC4.__Global.Decrypt(ref FContext, TmpBuf, ref TmpBuf2, (uint)Size);
		    SBUtils.__Global.Move(TmpBuf2, 0, OutBuffer, OutIndex, Size);
		}
		
		public TElBuiltInRC4SymmetricCrypto(int AlgID,
			TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{

			// Only this single algorithm ID is accepted; any other ID throws, with the ID in the
			// message.
			if (AlgID == 28673)
			{
				// Any mode other than cmDefault is rejected, since a stream cipher has no modes of
				// operation here.
				if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault)
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");

				FBlockSize = 1;
				FSkipKeyStreamBytes = 0;
			}

			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",	
					new object[] { AlgID }));
		}
		
		public TElBuiltInRC4SymmetricCrypto(byte[] AlgOID,
			TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
		{

			// Accepts only content equal to SB_OID_RC4 and keeps it in FOID. Other OIDs throw,
			// with their text form in the message.
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC4))
			{
				if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault)
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");

				FOID = AlgOID;
			}

			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",	
					new object[] { SBStrUtils.__Global.OIDToStr(AlgOID) }));
		}
		
		/// <summary>
		/// Delegates to the integer-ID constructor with the one ID it accepts, so block size and
		/// skip count are set there.
		/// </summary>
		public TElBuiltInRC4SymmetricCrypto(
			TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) :
			this(28673, Mode)
		{
		}
		
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			// Key material must already be set. The context is rebuilt from it on every call,
			// which restarts the keystream.
			SBRC4.__Global.Initialize(ref FContext, FKeyMaterial.Value);
			byte[] aBuf = null, bBuf = null;

            // Advances the keystream by running the cipher over a scratch buffer of
            // FSkipKeyStreamBytes bytes and discarding the output. With 256, for example, the
            // first data byte uses keystream byte 257.
            if (FSkipKeyStreamBytes > 0)
            {
                SBUtils.__Global.SetLength(ref aBuf, FSkipKeyStreamBytes);
                SBUtils.__Global.SetLength(ref bBuf, FSkipKeyStreamBytes);
                SBRC4.__Global.Encrypt(ref FContext, aBuf, ref bBuf, (uint)FSkipKeyStreamBytes);
            }
		}
		
		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			SBRC4.__Global.Initialize(ref FContext, FKeyMaterial.Value);
			byte[] aBuf = null, bBuf = null;

            // Mirrors the skip in InitializeEncryption. Both sides must use the same
            // SkipKeystreamBytes, or every byte decrypts wrongly.
            if (FSkipKeyStreamBytes > 0)
            {
                SBUtils.__Global.SetLength(ref aBuf, FSkipKeyStreamBytes);
                SBUtils.__Global.SetLength(ref bBuf, FSkipKeyStreamBytes);
                SBRC4.__Global.Decrypt(ref FContext, aBuf, ref bBuf, (uint)FSkipKeyStreamBytes);
            }
		}

        /// <summary>
        /// Singleton built in the static constructor. It creates instances for the three
        /// constructor forms and reports algorithm properties without needing an instance.
        /// </summary>
        public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
        {
            internal static readonly TElBuiltInRC4SymmetricCrypto.MetaClass instance;
            protected internal MetaClass() { }
            public static MetaClass Instance { get { return TElBuiltInRC4SymmetricCrypto.MetaClass.instance; } }
            static MetaClass() { instance = new MetaClass(); }
            public override Type ActualType { get { return typeof(TElBuiltInRC4SymmetricCrypto); } }
            public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) 
    		{
    			return new TElBuiltInRC4SymmetricCrypto(Mode);   
    		}
            
            public override object @new(byte[] AlgOID,
    			TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
    		{
    			return new TElBuiltInRC4SymmetricCrypto(AlgOID, Mode);     
    		}
            
            public override object @new(int AlgID,
				TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
    		{
    			return new TElBuiltInRC4SymmetricCrypto(AlgID, Mode);    
    		}

            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                // The defaults ignore the argument: a 16-byte key and a block length of 0.
                KeyLen = 16;
                BlockLen = 0;
            }
            
            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 0;
            }
            
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
            	if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC4))
            		return true;
            	
            	else
            		return false;
            }

            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
            	if (AlgID == 28673)
            		return true;
            	
            	else
            		return false;
            }
            
            protected internal override bool GetIsStreamCipher()
            {
                return true;
            }
        }

        public int SkipKeystreamBytes 
		{
			get { return FSkipKeyStreamBytes; }
			set { FSkipKeyStreamBytes = value; }
		}
        
        /// <summary>
        /// These static helpers forward to the MetaClass singleton, so capability answers live in
        /// one place.
        /// </summary>
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
        	TElBuiltInRC4SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
        }
        
        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInRC4SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}
        
        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
        	return TElBuiltInRC4SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
        }
        
        protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInRC4SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

        protected static bool GetIsStreamCipher()
        {
            return TElBuiltInRC4SymmetricCrypto.MetaClass.instance.GetIsStreamCipher();
        }

        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() { return TElBuiltInRC4SymmetricCrypto.MetaClass.instance; }
	}
}
