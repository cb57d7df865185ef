/*
 * Runs one long public-key computation on a worker thread on behalf of an owning token. Execute
 * picks the routine from the owner's FTokenType. Each routine reads its inputs from the owner's
 * fields and writes its results back into them, and it sets FFinished only when it completes.
 * Execute swallows every exception and then always calls FOwner.OnThreadTerminate, so a failure
 * shows only as FFinished remaining false. ProgressHandler is given to the math routines as their
 * progress callback and reports false once the thread has been asked to terminate. FElgG and FElgY
 * belong to the thread: both constructors create them and Dispose frees them.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBTypes;
using SBSymmetricCrypto;
using SBASN1;
using SBMath;
using SBAlgorithmIdentifier;
using SBRSA;
using SBDSA;
using SBElgamal;
using SBPublicKeyCrypto;
using SBX509;
using SBCertValidator;
using TPKAsyncTokenType = SBPKIAsync.TSBPublicKeyComputationTokenType;

using System.Net.Sockets;

namespace SBPKIAsync
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal class TElPublicKeyComputationThread : SBThreading.TElThread, IDisposable
    {	
        
        
        /// <summary>
        /// Token that supplies the inputs and receives the results; it is null when the thread is
        /// built through the bool constructor.
        /// </summary>
        internal TElPublicKeyComputationToken FOwner;
        /// <summary>
        /// Big integers owned by this thread. FElgG is the exponentiation base in ElgamalEncrypt,
        /// ElgamalSign and DSASign, and FElgY is raised in ElgamalEncrypt.
        /// </summary>
        internal SBMath.TLInt FElgG;
        internal SBMath.TLInt FElgY;
        /// <summary>
        /// Requested size in bits: it is divided by 8 for byte buffers and by 32 for LGenPrime.
        /// </summary>
        internal int FBits;
        /// <summary>
        /// True only after the selected routine completes; it stays false when a routine throws or
        /// returns early from a catch.
        /// </summary>
        internal bool FFinished;
        /// <summary>
        /// Makes a second Dispose call a no-op so the big integers are not destroyed twice.
        /// </summary>
        internal bool FDisposed;
        
        /// <summary>
        /// Picks a random odd T whose gcd with P1 (FElgP minus One) is exactly 1. It then computes
        /// FElgA = G^T mod P and FElgT1 = Y^T mod P.
        /// </summary>
        internal void ElgamalEncrypt() 
        {
            SBMath.TLInt T;
            SBMath.__Global.LCreate(out T);
            SBMath.TLInt P1;
            SBMath.__Global.LCreate(out P1);
            SBMath.TLInt K;
            SBMath.__Global.LCreate(out K);
            SBMath.TLInt One;
            SBMath.__Global.LCreate(out One);
            try 
            {
                do 
                {
                    // LGenerate sizes T by FElgP's length, so T can exceed P; the shift loop
                    // halves it until it is no longer greater.
                    SBMath.__Global.LGenerate(ref T, FOwner.FElgP.Length);
                    while (SBMath.__Global.LGreater(T, FOwner.FElgP))
                        SBMath.__Global.LShr(ref T);
                    T.Digits[0] = T.Digits[0] | 1;
                    SBMath.__Global.LSub(FOwner.FElgP, One, ref P1);
                    
                    // The gcd is written into FOwner.FElgT1, and the loop stops only when that
                    // value is a single digit equal to 1.
                    SBMath.__Global.LGCD(T, P1, ref FOwner.FElgT1, ref K);
                } while (!((FOwner.FElgT1.Length == 1) && (FOwner.FElgT1.Digits[0] == 1)));
                try 
                {
                    // If either exponentiation throws, the method returns without setting
                    // FFinished; the finally block still frees the temporaries.
                    SBMath.__Global.LMModPower(FElgG, T, FOwner.FElgP, ref FOwner.FElgA, ProgressHandler, null, true);
                    // FElgT1 held the gcd from the loop and is overwritten here with the second
                    // result.
                    SBMath.__Global.LMModPower(FElgY, T, FOwner.FElgP, ref FOwner.FElgT1, ProgressHandler, null, true);
                } 
                catch 
                {
                    return;
                }
                FFinished = true;
            }
            finally 
            {
                // Runs on every exit path, including the early return from the catch.
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref P1);
                SBMath.__Global.LDestroy(ref K);
                SBMath.__Global.LDestroy(ref One);
            }
        }
        
        /// <summary>
        /// Stores FElgP minus One in FOwner.FElgT2. It then picks a random odd T whose gcd with it
        /// is 1 and computes FElgA = G^T mod P.
        /// </summary>
        internal void ElgamalSign() 
        {
            SBMath.TLInt T;
            SBMath.__Global.LCreate(out T);
            SBMath.TLInt T1;
            SBMath.__Global.LCreate(out T1);
            SBMath.TLInt One;
            SBMath.__Global.LCreate(out One);
            try 
            {
                SBMath.__Global.LSub(FOwner.FElgP, One, ref FOwner.FElgT2);
                do 
                {
                    SBMath.__Global.LGenerate(ref T, FOwner.FElgP.Length);
                    while (SBMath.__Global.LGreater(T, FOwner.FElgP))
                        SBMath.__Global.LShr(ref T);
                    T.Digits[0] = T.Digits[0] | 1;
                    // The second output of LGCD goes straight into FOwner.FElgKInv; T1 receives
                    // the gcd and is only a loop test.
                    SBMath.__Global.LGCD(T, FOwner.FElgT2, ref T1, ref FOwner.FElgKInv);
                } while (!((T1.Length == 1) && (T1.Digits[0] == 1)));
                try 
                {
                    // This call passes this as the callback data where ElgamalEncrypt passes null;
                    // ProgressHandler ignores its argument, so the result is the same.
                    SBMath.__Global.LMModPower(FElgG, T, FOwner.FElgP, ref FOwner.FElgA, ProgressHandler, this, true);
                } 
                catch 
                {
                    return;
                }
                FFinished = true;
            }
            finally 
            {
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref T1);
                SBMath.__Global.LDestroy(ref One);
            }
        }
        
        internal void PrimeGeneration() 
        {
            try 
            {
                // Writes into FOwner.FPrime and passes FBits shifted right by 5, for example 1024
                // bits becomes 32.
                SBMath.__Global.LGenPrime(FOwner.FPrime, (FBits >> 5), false, ProgressHandler, null, true);
            } 
            catch 
            {
                return;
            }
            FFinished = true;
        }
        
        internal void DSASign() 
        {
            // FDSAK is filled from a newly initialised RC4 random context outside the try, so an
            // error here goes to Execute's catch.
            SBMath.TRC4RandomContext RC4 = default(SBMath.TRC4RandomContext);
            SBMath.__Global.LRC4Init(ref RC4);
            SBMath.__Global.LRandom(ref RC4, FOwner.FDSAK, 18);
            try 
            {
                // Computes FDSAT1 = G^K mod P, with FElgG as the base.
                SBMath.__Global.LMModPower(FElgG, FOwner.FDSAK, FOwner.FDSAP, ref FOwner.FDSAT1, ProgressHandler, null, true);
            } 
            catch 
            {
                return;
            }
            // Reduces the power modulo Q into FDSAR only after the exponentiation succeeded.
            SBMath.__Global.LModEx(FOwner.FDSAT1, FOwner.FDSAQ, ref FOwner.FDSAR);
            FFinished = true;
        }

        internal void RSAGeneration() 
        {
            int l;
            int bufSize;
            int modulusLength;
            int publicExponentLength;
            int privateExponentLength;
            int blobSize;
            int copyOfPrime1Length;
            int copyOfPrime2Length;
            int copyOfExponent1Length;
            int copyOfExponent2Length;
            int copyOfCoefficientLength;

            byte[] modulusBuf = new byte[0];
            byte[] privateExponentBuf = new byte[0];
            byte[] publicExponentBuf = new byte[0];
            byte[] blobBuf = new byte[0];
            byte[] prime1Buf = new byte[0];
            byte[] prime2Buf = new byte[0];
            byte[] exponent1Buf = new byte[0];
            byte[] exponent2Buf = new byte[0];
            byte[] coefficientBuf = new byte[0];
            

            // For 1024 bits, l = 128, each key buffer is 132 bytes, and blobSize = 512 + 65 + 5 +
            // 64 = 646.
            l = FBits >> 3;

            bufSize = l + 4;
            modulusLength = bufSize;
            privateExponentLength = bufSize;
            publicExponentLength = bufSize;
            blobSize = l * 4 + ((l >> 1) + 1) + 5 + 64;

            SBUtils.__Global.SetLength(ref modulusBuf, modulusLength);
            SBUtils.__Global.SetLength(ref privateExponentBuf, privateExponentLength);
            SBUtils.__Global.SetLength(ref publicExponentBuf, publicExponentLength);
            SBUtils.__Global.SetLength(ref blobBuf, blobSize);
            // Lengths are passed by ref, and the blobSize that comes back is what sizes blobBuf
            // and FKeyBlob later.
            if (!SBRSA.__Global.Generate(FBits, ref modulusBuf, ref modulusLength, ref publicExponentBuf, 
                    ref publicExponentLength,  ref privateExponentBuf, ref privateExponentLength, ref blobBuf, 
                    ref blobSize, ProgressHandler, this))
                throw new EElPublicKeyAsyncCalculatorError("RSA generation failed");
            copyOfPrime1Length = l;
            copyOfPrime2Length = l;
            copyOfExponent1Length = l;
            copyOfExponent2Length = l;
            copyOfCoefficientLength = l;

            // Resets the modulus and exponent lengths to the full buffer size, since Generate may
            // have changed them through ref. Each prime and coefficient buffer gets l bytes.
            bufSize = l + 4; 
            modulusLength = bufSize;
            privateExponentLength = bufSize;
            publicExponentLength = bufSize;

            SBUtils.__Global.SetLength(ref prime1Buf, copyOfPrime1Length);
            SBUtils.__Global.SetLength(ref prime2Buf, copyOfPrime2Length);
            SBUtils.__Global.SetLength(ref exponent1Buf, copyOfExponent1Length);
            SBUtils.__Global.SetLength(ref exponent2Buf, copyOfExponent2Length);
            SBUtils.__Global.SetLength(ref coefficientBuf, copyOfCoefficientLength);
            SBUtils.__Global.SetLength(ref blobBuf, blobSize);
            SBUtils.__Global.SetLength(ref modulusBuf, modulusLength);
            SBUtils.__Global.SetLength(ref publicExponentBuf, publicExponentLength);
            SBUtils.__Global.SetLength(ref privateExponentBuf, privateExponentLength);
            // Parses the generated blob back into its eight components; a failure throws, Execute
            // catches it, and FFinished stays false.
            if (!SBRSA.__Global.DecodePrivateKey(blobBuf, ref modulusBuf, ref modulusLength, ref publicExponentBuf, 
                    ref publicExponentLength, ref privateExponentBuf, ref privateExponentLength, ref prime1Buf, 
                    ref copyOfPrime1Length, ref prime2Buf, ref copyOfPrime2Length, ref exponent1Buf, 
                    ref copyOfExponent1Length, ref exponent2Buf, ref copyOfExponent2Length, ref coefficientBuf, 
                    ref copyOfCoefficientLength ))
                throw new EElPublicKeyAsyncCalculatorError("RSA private key decoding failed");
            // Copies exactly blobSize bytes into the owner's FKeyBlob. Each buffer is then turned
            // into the owner's big integer using the length the decode reported.
            SBUtils.__Global.SetLength(ref FOwner.FKeyBlob, blobSize);
            SBUtils.__Global.Move((blobBuf as System.Array), 0, (FOwner.FKeyBlob as System.Array), 0, blobSize);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAM, modulusBuf, modulusLength);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrivExp, privateExponentBuf, privateExponentLength);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPubExp, publicExponentBuf, publicExponentLength);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrime1, prime1Buf, copyOfPrime1Length);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrime2, prime2Buf, copyOfPrime2Length);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAExp1, exponent1Buf, copyOfExponent1Length);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSAExp2, exponent2Buf, copyOfExponent2Length);
            SBUtils.__Global.PointerToLInt(ref FOwner.FRSACoeff, coefficientBuf, copyOfCoefficientLength);
            FFinished = true;		

        }
        
        internal void DSAGeneration() 
        {
            int Len;
            int KP;
            int SubGroupLength;
            int GLen;
            int YLen;
            int XLen;
            int BlobSize;
            // For 1024 bits, Len = 128, KP = 132, Q gets 20 bytes, and BlobSize = 528 + 80 + 5 =
            // 613.
            Len = (FBits >> 3);
            KP = Len + 4;
            SubGroupLength = 20;
            GLen = KP;
            YLen = KP;
            XLen = KP;
            BlobSize = KP * 4 + 20 * 4 + 5;
            
            byte[] P = new byte[0];
            SBUtils.__Global.SetLength(ref P, KP);
            byte[] Q = new byte[0];
            SBUtils.__Global.SetLength(ref Q, SubGroupLength);
            byte[] G = new byte[0];
            SBUtils.__Global.SetLength(ref G, GLen);
            byte[] Y = new byte[0];
            SBUtils.__Global.SetLength(ref Y, YLen);
            byte[] X = new byte[0];
            SBUtils.__Global.SetLength(ref X, XLen);
            byte[] Blob = new byte[0];
            SBUtils.__Global.SetLength(ref Blob, BlobSize);
            // KP is both P's buffer size going in and P's reported length coming out, and that
            // output length is used to convert P.
            if (!SBDSA.__Global.Generate(FBits, ref P, ref KP, ref Q, ref SubGroupLength, ref G, ref GLen, 
                    ref Y, ref YLen, ref X, ref XLen, ref Blob, ref BlobSize, ProgressHandler, this))
                throw new EElPublicKeyAsyncCalculatorError("DSA generation failed");
            SBUtils.__Global.PointerToLInt(ref FOwner.FDSAP, P, KP);
            SBUtils.__Global.PointerToLInt(ref FOwner.FDSAQ, Q, SubGroupLength);
            SBUtils.__Global.PointerToLInt(ref FOwner.FDSAG, G, GLen);
            SBUtils.__Global.PointerToLInt(ref FOwner.FDSAX, X, XLen);
            SBUtils.__Global.PointerToLInt(ref FOwner.FDSAY, Y, YLen);
            SBUtils.__Global.SetLength(ref FOwner.FKeyBlob, BlobSize);
            SBUtils.__Global.Move((Blob as System.Array), 0, (FOwner.FKeyBlob as System.Array), 0, BlobSize);
            FFinished = true;
        }
        
        internal void ElgamalGeneration() 
        {
            // Generate writes P and FElgT1, FElgT2 and FElgT3 into the owner's fields directly; a
            // false result throws.
            if (!SBElgamal.__Global.Generate(FBits, FOwner.FElgP, FOwner.FElgT1, FOwner.FElgT2, FOwner.FElgT3, ProgressHandler, this))
                throw new EElPublicKeyAsyncCalculatorError("Elgamal generation failed");
            FFinished = true;
        }
        
        /// <summary>
        /// Ignores Data and reports false once termination has been requested on this thread.
        /// </summary>
        internal bool ProgressHandler(object Data) 
        {
            return !base.Terminated;
        }
		
        /// <summary>
        /// A token type without a case runs nothing and leaves FFinished false.
        /// </summary>
        protected override void Execute()
        {
			try
			{
				switch ((FOwner.FTokenType))
				{
					case TPKAsyncTokenType.attElgamalEncrypt : 
						ElgamalEncrypt();
						break;
					case TPKAsyncTokenType.attElgamalSign : 
						ElgamalSign();
						break;
					case TPKAsyncTokenType.attPrimeGeneration : 
						PrimeGeneration();
						break;
					case TPKAsyncTokenType.attDSASign : 
						DSASign();
						break;
					case TPKAsyncTokenType.attDSAGeneration : 
						DSAGeneration();
						break;
					case TPKAsyncTokenType.attRSAGeneration : 
						RSAGeneration();
						break;
					case TPKAsyncTokenType.attElgamalGeneration : 
						ElgamalGeneration();
						break;
				}
			} 
			catch
			{
			}
			// Sits after the catch, so the owner is notified whether the routine succeeded, failed
			// or was never chosen.
			FOwner.OnThreadTerminate(this);
		}
		
        
        /// <summary>
        /// Passes true to the same base parameter that the other constructor names CreateSuspended.
        /// </summary>
        public TElPublicKeyComputationThread(TElPublicKeyComputationToken Owner) : base(true)
        {
            FOwner = Owner;
            SBMath.__Global.LCreate(out FElgG);
            SBMath.__Global.LCreate(out FElgY);
            FFinished = false;
            FDisposed = false;
        }
        
        /// <summary>
        /// Leaves FOwner null; used by the metaclass factory that takes only the suspend flag.
        /// </summary>
        public TElPublicKeyComputationThread(bool CreateSuspended) : base(CreateSuspended)
        {
            FOwner = null;
            SBMath.__Global.LCreate(out FElgG);
            SBMath.__Global.LCreate(out FElgY);
            FFinished = false;
            FDisposed = false;
        }
		
        /// <summary>
        /// Frees only FElgG and FElgY; the owner's big integers are not touched.
        /// </summary>
        public virtual void Dispose() 
        {
            if (!FDisposed) 
            {
                SBMath.__Global.LDestroy(ref FElgG);
                SBMath.__Global.LDestroy(ref FElgY);
                FDisposed = true;
            }
        }

		/// <summary>
		/// The class implements MetaClass for TElPublicKeyComputationThread
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		new public class MetaClass : SBThreading.TElThread.MetaClass
        {

			/// <summary>
			/// Single shared metaclass, built once in the static constructor and returned by
			/// Instance and GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance;

			protected internal MetaClass()
			{
			}

			public static MetaClass Instance { get { return instance; } }


			static MetaClass() {
				instance = new MetaClass();
			}


			public override System.Type ActualType { get { return typeof(TElPublicKeyComputationThread); } }


			public override object @new(bool CreateSuspended) {
				return new TElPublicKeyComputationThread(CreateSuspended);
			}

			/// <summary>
			/// Factory overload that builds a thread bound to an owner, as the owner constructor
			/// does.
			/// </summary>
			public object @new(TElPublicKeyComputationToken Owner) {
				return new TElPublicKeyComputationThread(Owner);
			}
		}

		public override SBThreading.TElThread.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

    }
}
