/*
 * Holds one asynchronous public-key computation, such as a key or prime generation, a signature or
 * an encryption, that runs on its own worker thread. The constructor creates the thread, registers
 * the token with its owner and creates eight big integers. Begin* methods load inputs into the
 * token or the thread, and Start or Resume sets the owner's priority and resumes the thread. When
 * the thread terminates, OnThreadTerminate clears FThread, and Finished, Wait, Cancel and Dispose
 * all check for that null. Dispose stops the thread, waits for it, releases the token from the
 * owner and destroys the integers.
 */
using System.Runtime.InteropServices;
using System;
using SBThreading;
using SBMath;
using SBUtils;
namespace SBPKIAsync
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElPublicKeyComputationToken: IDisposable
	{
		/// <summary>
		/// Cleared only by OnThreadTerminate; a null value here is the sole completion signal.
		/// </summary>
		internal TElThread FThread;
		/// <summary>
		/// A copy of the thread's FFinished flag, taken when the thread terminates.
		/// </summary>
		internal bool FThreadFinished;
		internal TElPublicKeyAsyncCalculator FOwner;
		internal TSBPublicKeyComputationTokenType FTokenType;
		/// <summary>
		/// Eight slots created by the constructor; the per-algorithm fields below are aliases of
		/// them, e.g. slot 0 is FElgA, FPrime, FRSAM and FDSAP at once, so one token holds only one
		/// algorithm's values.
		/// </summary>
		internal TLInt[] FLIntArray;
		internal TLInt FElgA;
		internal TLInt FElgP;
		internal TLInt FElgQ;
		internal TLInt FElgR;
		internal TLInt FElgT1;
		internal TLInt FElgT2;
		internal TLInt FElgT3;
		internal TLInt FElgKInv;
		internal TLInt FPrime;
		internal TLInt FRSAM;
		internal TLInt FRSAPrivExp;
		internal TLInt FRSAPubExp;
		internal TLInt FRSAPrime1;
		internal TLInt FRSAPrime2;
		internal TLInt FRSAExp1;
		internal TLInt FRSAExp2;
		internal TLInt FRSACoeff;
		internal TLInt FDSAP;
		internal TLInt FDSAQ;
		internal TLInt FDSAG;
		internal TLInt FDSAY;
		internal TLInt FDSAX;
		internal TLInt FDSAT1;
		internal TLInt FDSAR;
		internal TLInt FDSAK;
		internal byte[] FKeyBlob;
		internal object FData;
		internal bool FDisposed;
		
		/// <summary>
		/// Sender must be a TElPublicKeyComputationThread; with any other type the cast gives null
		/// and the field read throws.
		/// </summary>
		internal void OnThreadTerminate(object Sender)
		{
			{
				FThreadFinished = (Sender as TElPublicKeyComputationThread).FFinished;
				FThread = null;
			}
		}
		
		internal bool GetFinished()
		{
			return FThread == null;
		}
		
		/// <summary>
		/// P goes into the token's FElgP (slot 1), while G and Y are copied into the thread's own
		/// fields, so FThread must still be non-null.
		/// </summary>
		protected internal void BeginElgamalEncryption(TLInt P, TLInt G, TLInt Y)
		{
			{
				SBMath.__Global.LCopy(ref FElgP, P);
				SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
				SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgY, Y);
			}
		}
		
		protected internal void BeginElgamalSigning(TLInt P, TLInt G)
		{
			{
				SBMath.__Global.LCopy(ref FElgP, P);
				SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
			}
		}
		
		/// <summary>
		/// Bits goes on the thread object; the RSA, DSA and Elgamal generation starters below do
		/// the same.
		/// </summary>
		protected internal void BeginPrimeGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}
		
		protected internal void BeginDSASigning(TLInt P, TLInt Q, TLInt G)
		{
			{
				SBMath.__Global.LCopy(ref FDSAP, P);
				SBMath.__Global.LCopy(ref FDSAQ, Q);
				SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
			}
		}
		
		protected internal void BeginRSAGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}
		
		protected internal void BeginDSAGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}
		
		protected internal void BeginElgamalGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}
		
		/// <summary>
		/// Start and Resume do the same thing: apply the owner's current priority, then resume;
		/// once the thread has gone, both do nothing.
		/// </summary>
		protected internal void Start()
		{
			if (FThread != null)
			{
				FThread.Priority = FOwner.Priority;
				FThread.Resume();
			}
		}
		
		protected internal void Resume()
		{
			if (FThread != null)
			{
				FThread.Priority = FOwner.Priority;
				FThread.Resume();
			}
		}
		
		/// <summary>
		/// Terminate only asks the thread to stop and does not wait; Cancel and Dispose add the
		/// wait.
		/// </summary>
		protected internal void Stop()
		{
			if (FThread != null)
				FThread.Terminate();
		}
		
		/// <summary>
		/// Polls every 50 ms with no timeout, so it blocks until OnThreadTerminate clears FThread.
		/// </summary>
		protected internal void Wait()
		{
			while (true)
			{
				if (FThread == null)
					break;
				System.Threading.Thread.Sleep(50);
			}
		}
		
		/// <summary>
		/// With Disposing false, only FDisposed is set; with true, the token stops the thread,
		/// polls every 100 ms until it is cleared, releases itself from the owner and then destroys
		/// every slot. A second call does nothing.
		/// </summary>
		protected internal void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FThread != null)
						{
							Stop();
							while (true)
							{
								if (FThread == null)
									break;
								System.Threading.Thread.Sleep(100);
							}
						}
						FOwner.Release(this);
						TLInt[] Ints = FLIntArray;
						int Count;
						if (Ints != null)
							Count = Ints.Length;
						else
							Count = 0;
						int Index;
						// With the eight slots, Limit goes from 7 to 8 and the loop destroys
						// indexes 0 to 7; an empty array skips the loop.
						int Limit = Count - 1;
						Index = 0;
						if (Index <= Limit)
						{
							Limit++;
							do
							{
								SBMath.__Global.LDestroy(ref FLIntArray[Index]);
								Index++;
							} while (Index != Limit);
						};
						GC.SuppressFinalize(this);
					}
					FDisposed = true;
				}
				finally
				{
				}
			}
		}
		
		public TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType TokenType, TElPublicKeyAsyncCalculator Owner): base()
		{
			{
				FLIntArray = new TLInt[8];
				FThread = new TElPublicKeyComputationThread(this);
				// The thread frees itself after it terminates, so after the callback the token
				// holds no reference to it.
				FThread.FreeOnTerminate = true;
				FTokenType = TokenType;
				FOwner = Owner;
				FOwner.AddTokenToList(this);
				TLInt[] Ints = FLIntArray;
				int Count;
				if (Ints != null)
					Count = Ints.Length;
				else
					Count = 0;
				int Index;
				int Limit = Count - 1;
				Index = 0;
				if (Index <= Limit)
				{
					Limit++;
					do
					{
						SBMath.__Global.LCreate(out FLIntArray[Index]);
						Index++;
					} while (Index != Limit);
				};
				// Each algorithm's values map onto slots 0 to 7 in order, so FElgP, FRSAPrivExp
				// and FDSAQ all share slot 1.
				FElgA = FLIntArray[0];
				FElgP = FLIntArray[1];
				FElgQ = FLIntArray[2];
				FElgR = FLIntArray[3];
				FElgT1 = FLIntArray[4];
				FElgT2 = FLIntArray[5];
				FElgT3 = FLIntArray[6];
				FElgKInv = FLIntArray[7];
				FPrime = FLIntArray[0];
				FRSAM = FLIntArray[0];
				FRSAPrivExp = FLIntArray[1];
				FRSAPubExp = FLIntArray[2];
				FRSAPrime1 = FLIntArray[3];
				FRSAPrime2 = FLIntArray[4];
				FRSAExp1 = FLIntArray[5];
				FRSAExp2 = FLIntArray[6];
				FRSACoeff = FLIntArray[7];
				FDSAP = FLIntArray[0];
				FDSAQ = FLIntArray[1];
				FDSAG = FLIntArray[2];
				FDSAY = FLIntArray[3];
				FDSAX = FLIntArray[4];
				FDSAT1 = FLIntArray[5];
				FDSAR = FLIntArray[6];
				FDSAK = FLIntArray[7];
				FDisposed = false;
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
		}
		
		/// <summary>
		/// Blocks the caller until the thread has terminated.
		/// </summary>
		public void Cancel()
		{
			if (FThread != null)
			{
				FThread.Terminate();
				Wait();
			}
		}
		
		public TSBPublicKeyComputationTokenType TokenType
		{
			get
			{
				return FTokenType;
			}
		}
		
		public bool Finished
		{
			get
			{
				return GetFinished();
			}
		}
		
		/// <summary>
		/// Unused by the token itself; caller-owned state carried with it.
		/// </summary>
		public object Data
		{
			get
			{
				return FData;
			}
			set
			{
				FData = value;
			}
		}
	}
}
