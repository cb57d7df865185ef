/*
 * Computes X^E mod M for big integers using Montgomery multiplication and a sliding window over
 * the exponent bits. LSSHModPower allocates a context of 16 scratch integers and passes it to
 * LMModPowerEx. LMModPowerEx builds the Montgomery parameters, precomputes odd powers of the base,
 * then scans the exponent from its top bit, squaring and multiplying through LMModMult. LMModMult
 * multiplies and then reduces with LFromMont, which works word by word through LMulAddWords and
 * LMulAdd. The scratch slots are reused across these calls, so each multiply overwrites slot 0.
 */
namespace SBSSHMath
{
	/// <summary>
	/// Montgomery parameters for one odd modulus: Ri is the bit size of R and a multiple of 32, RR
	/// holds R squared mod N, and N0 is the word multiplier used during reduction.
	/// </summary>
	internal class TSBModExpContextMont
	{
		public int Ri;
		public SBMath.TLInt RR;
		public SBMath.TLInt N;
		public SBMath.TLInt Ni;
		public uint N0;
	}
	
	/// <summary>
	/// Sixteen scratch integers shared by the routines below; every LMModMult and LFromMont
	/// overwrites slot 0, and LMModPowerEx keeps temporaries in slots 6 to 9 and 15.
	/// </summary>
	internal class TSBModExpContext
	{
		public SBMath.TLInt[] bn = new SBMath.TLInt[16];
	}

	public class __Global
	{
		public static void LSSHModPower(SBMath.TLInt X, SBMath.TLInt E, SBMath.TLInt M, SBMath.TLInt Y)
		{
			TSBModExpContext Ctx = new TSBModExpContext();
			int i;
			{
				int lastSlot = 15;
				for (i = 0; i <= lastSlot; i++)
					SBMath.__Global.LCreate(out Ctx.bn[i]);
			}
			LMModPowerEx(X, E, M, Y, Ctx, null, null, false);
			{
				int lastSlot = 15;
				for (i = 0; i <= lastSlot; i++)
					SBMath.__Global.LDestroy(ref Ctx.bn[i]);
			}
		}
		
		public static void LSSHModPower(SBMath.TLInt X, SBMath.TLInt E, SBMath.TLInt M, SBMath.TLInt Y, SBMath.TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			TSBModExpContext Ctx = new TSBModExpContext();
			int i;
			{
				int lastSlot = 15;
				for (i = 0; i <= lastSlot; i++)
					SBMath.__Global.LCreate(out Ctx.bn[i]);
			}
			// When RaiseExceptionOnCancel is set, any exception from the computation is replaced
			// by the cancel exception; otherwise it is suppressed and Y keeps whatever value it
			// had reached.
			try
			{
				LMModPowerEx(X, E, M, Y, Ctx, ProgressFunc, Data, true);
			}
			catch
			{
				if (RaiseExceptionOnCancel)
					throw (new SBMath.EElMathException("Mathematical operation canceled"));
			}
			finally
			{
				{
					int lastSlot = 15;
					for (i = 0; i <= lastSlot; i++)
						SBMath.__Global.LDestroy(ref Ctx.bn[i]);
				}
			}
		}

		/// <summary>
		/// RR and N must exist before LInitializeExp, which writes into both.
		/// </summary>
		internal static void LCreateExp(TSBModExpContextMont MontCtx)
		{
			MontCtx.Ri = 0;
			SBMath.__Global.LCreate(out MontCtx.RR);
			SBMath.__Global.LCreate(out MontCtx.N);
			MontCtx.Ni = null;
		}
		
		internal static void LDestroyExp(TSBModExpContextMont MontCtx)
		{
			SBMath.__Global.LDestroy(ref MontCtx.RR);
			SBMath.__Global.LDestroy(ref MontCtx.N);
		}
		
		/// <summary>
		/// Copies M into N, sets Ri, derives N0 from the lowest word of M through GCD and division,
		/// and sets RR; Ctx.bn[0] and bn[1] serve as scratch.
		/// </summary>
		internal static void LInitializeExp(TSBModExpContextMont MontCtx, SBMath.TLInt M, TSBModExpContext Ctx)
		{
			SBMath.TLInt a = null;
			SBMath.TLInt b = null;
			SBMath.TLInt c;
			uint[] low = new uint[2];
			c = MontCtx.RR;
			SBMath.__Global.LCopy(ref MontCtx.N, M);
			SBMath.__Global.LCreate(out a);
			SBMath.__Global.LCreate(out b);
			// Example: a 1000-bit M gives (1000+31)>>5 = 32 words, so Ri = 1024.
			MontCtx.Ri = ((int) ((SBMath.__Global.LBitCount(M) + (uint) 31) >> 5) << 5);
			SBMath.__Global.LShlNum(b, c, 32);
			low[0] = M.Digits[0];
			low[1] = 0;
			b.Digits[0] = low[0];
			b.Digits[1] = low[1];
			b.Length = 1;
			SBMath.__Global.LGCD(c, b, ref Ctx.bn[0], ref a);
			// If the GCD step leaves a at zero, the method returns with N0 and RR unset.
			if (SBMath.__Global.LNull(a))
				return ;
			SBMath.__Global.LShiftLeft(ref a, 1);
			Ctx.bn[0].Digits[0] = 1;
			Ctx.bn[0].Length = 1;
			SBMath.__Global.LSub(a, Ctx.bn[0], ref Ctx.bn[1]);
			SBMath.__Global.LCopy(ref a, Ctx.bn[1]);
			SBMath.__Global.LDiv(a, b, ref Ctx.bn[0], ref Ctx.bn[1]);
			Ctx.bn[1].Digits[0] = 1;
			Ctx.bn[1].Length = 1;
			SBMath.__Global.LAdd(Ctx.bn[0], Ctx.bn[1], ref a);
			// LFromMont multiplies this word with each low word of its input to choose the
			// multiple of N it adds.
			MontCtx.N0 = Ctx.bn[0].Digits[0];
			SBMath.__Global.LDestroy(ref a);
			Ctx.bn[0].Digits[0] = 1;
			Ctx.bn[0].Length = 1;
			// RR = 2^(2·Ri) mod N, for example 2^2048 mod N when Ri is 1024.
			SBMath.__Global.LShlNum(Ctx.bn[0], MontCtx.RR, MontCtx.Ri << 1);
			SBMath.__Global.LMod(MontCtx.RR, MontCtx.N, ref MontCtx.RR);
			SBMath.__Global.LDestroy(ref b);
			SBMath.__Global.LDestroy(ref a);
		}
		
		internal static void LMulAdd(ref uint R, uint A, uint W, ref uint C)
		{
			// R + A·W + C always fits in 64 bits, since (2^32−1)^2 + 2(2^32−1) = 2^64−1; the low
			// half stays in R and the high half becomes the carry.
			ulong v = (ulong) (W) * A + R + C;
			unchecked {R = (uint) (v & 0xffffffff);}
			unchecked {C = (uint) ((v >> 32) & 0xffffffff);}
		}
		
		/// <summary>
		/// Adds ap[0..Num−1]·W into rp from index ARpi, carrying from word to word, and returns the
		/// carry out of the last word; Num is tested only after each step, so it must be at least
		/// 1.
		/// </summary>
		internal static uint LMulAddWords(uint[] rp, uint[] ap, int Num, uint W, [System.Runtime.InteropServices.DefaultParameterValue(0)] int ARpi)
		{
			uint C = 0;
			int ApStart;
			int RpStart;
			
			ApStart = 0;
			RpStart = ARpi;
			
			for(;;)
			{
				LMulAdd(ref rp[RpStart], ap[ApStart], W, ref C);
				Num--;
				if (Num == 0)
					break;
				
				LMulAdd(ref rp[RpStart+1], ap[ApStart+1], W, ref C);
				Num--;
				if (Num == 0)
					break;
				
				LMulAdd(ref rp[RpStart+2], ap[ApStart+2], W, ref C);
				Num--;
				if (Num == 0)
					break;
				
				LMulAdd(ref rp[RpStart+3], ap[ApStart+3], W, ref C);
				Num--;
				if (Num == 0)
					break;
				
				ApStart += 4;
				RpStart += 4;
			}
			return C;
		}
		
		/// <summary>
		/// Montgomery reduction: for each of the n_digits low words it adds word·N0·N at that
		/// offset, then drops the low Ri bits and subtracts N once if Res is still greater.
		/// </summary>
		internal static bool LFromMont(SBMath.TLInt A, SBMath.TLInt Res, TSBModExpContextMont Mont, TSBModExpContext Ctx)
		{
			SBMath.TLInt n;
			// r is Ctx.bn[0], and LMModMult passes that same slot as A.
			SBMath.TLInt r = Ctx.bn[0];
			SBMath.__Global.LCopy(ref r, A);
			n = Mont.N;
			uint[] src;
			uint[] dst;
			int offset;
			uint w;
			uint k;
			int shiftDigits = Mont.Ri >> 5;
			int n_digits;
			int aLength;
			int rLength;
			int j;
			int z;
			n_digits = n.Length;
			// Leaves room for A, the added multiples of N and a carry word; for example, a 32-word
			// N with Ri 1024 gives 32+32+1 = 65 words.
			aLength = n_digits + shiftDigits + 1;
			src = n.Digits;
			dst = r.Digits;
			offset = 0;
			for (j = r.Length + 1; j <= aLength; j++)
				r.Digits[j - 1] = 0;
			r.Length = aLength;
			w = Mont.N0;
			for (j = 0; j <= n_digits - 1; j++)
			{
				k = LMulAddWords(dst, src, n_digits, unchecked((uint) ((((int) (dst[offset]) & 0xffffffff) * w) & 0xffffffff)), offset);
				dst[offset + n_digits] += k;
				// The top word wrapped around, so the carry ripples upward while each incremented
				// word becomes zero.
				if (dst[offset + n_digits] < k)
				{
					z = n_digits + 1;
					dst[offset + z] += 1;
					for(;; z++)
					{
						if (((int) (dst[offset + z]) & 0xffffffff) != (uint) 0)
							break;
						dst[offset + z + 1] += 1;
					}
				}
				offset++;
			}
			for(;;)
			{
				if ((int) (r.Digits[r.Length - 1]) != (uint) 0)
					break;
				r.Length = r.Length - 1;
			}
			src = r.Digits;
			dst = Res.Digits;
			// Copying from word shiftDigits onward divides by 2^Ri.
			z = shiftDigits;
			rLength = r.Length - z;
			for (j = 0; j <= rLength - 1; j++)
				dst[j] = src[j + z];
			Res.Length = rLength;
			if (SBMath.__Global.LGreater(Res, Mont.N))
			{
				SBMath.__Global.LSub(Res, Mont.N, ref Ctx.bn[0]);
				SBMath.__Global.LCopy(ref Res, Ctx.bn[0]);
			}
			return true;
		}
		
		/// <summary>
		/// With both inputs in Montgomery form the result stays in that form; with B = RR it
		/// converts A into that form.
		/// </summary>
		internal static bool LMModMult(SBMath.TLInt A, SBMath.TLInt B, TSBModExpContextMont Mont, TSBModExpContext Ctx, SBMath.TLInt Res)
		{
			SBMath.TLInt r = Ctx.bn[0];
			if (SBMath.__Global.LEqual(A, B))
				SBMath.__Global.LMult(A, A, ref r);
			else
				SBMath.__Global.LMult(A, B, ref r);
			LFromMont(r, Res, Mont, Ctx);
			return true;
		}
		
		/// <summary>
		/// Sets R = A^P mod M and returns true; it returns false with R untouched for an even M, or
		/// with R partly computed when ProgressFunc cancels.
		/// </summary>
		internal static bool LMModPowerEx(SBMath.TLInt A, SBMath.TLInt P, SBMath.TLInt M, SBMath.TLInt R, TSBModExpContext Ctx, SBMath.TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			bool result = false;
			int i;
			int b;
			int w;
			int bits;
			int v;
			int wstart;
			int wend;
			int P_bits;
			SBMath.TLInt n;
			SBMath.TLInt[] Am = new SBMath.TLInt[16];
			TSBModExpContextMont MontCtx;
			SBMath.TLInt r;
			{
				int lastSlot = 15;
				for (i = 0; i <= lastSlot; i++)
					Am[i] = null;
			}
			
			if ((M.Digits[0] & 0x1) != 1)
			{
				result = false;
				return result;
			}
			
			// bn[15] holds the base squared in Montgomery form, which is the step between the
			// precomputed odd powers.
			n = Ctx.bn[15];
			P_bits = (int) SBMath.__Global.LBitCount(P);
			if (P_bits == 0)
			{
				R.Digits[0] = 1;
				R.Length = 1;
				result = true;
				return result;
			}
			
			result = false;
			MontCtx = new TSBModExpContextMont();
			LCreateExp(MontCtx);
			LInitializeExp(MontCtx, M, Ctx);
			
			SBMath.__Global.LCreate(out Am[0]);
			if (SBMath.__Global.LGreater(A, M))
			{
				SBMath.__Global.LMod(A, M, ref Am[0]);
				r = Am[0];
			}
			else
			{
				r = A;
			}
			// Am[0] becomes A in Montgomery form.
			LMModMult(r, MontCtx.RR, MontCtx, Ctx, Am[0]);
			LMModMult(Am[0], Am[0], MontCtx, Ctx, n);
			if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
			{
				return result;
			}
			
			// Window size by exponent length: up to 20 bits gives 1, 21 to 119 gives 3, 120 to 250
			// gives 4, and above 250 gives 5.
			if (P_bits <= 20)
				w = 1;
			else if (P_bits > 250)
				w = 5;
			else if (P_bits >= 120)
				w = 4;
			else
				w = 3;
			
			// Am[i] holds A^(2i+1); for example, w=4 fills Am[0..7] with A^1, A^3, …, A^15.
			b = 1 << (w - 1);
			int lastPrecomputed = b - 1;
			for (i = 1; i <= lastPrecomputed; i++)
			{
				SBMath.__Global.LCreate(out Am[i]);
				LMModMult(Am[i - 1], n, MontCtx, Ctx, Am[i]);
				if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
				{
					return result;
				}
			}
			
			// v stays 1 until the first window is applied, so the starting value 1 is never
			// squared.
			v = 1;
			wend = P_bits - 1;
			// R starts as 1 in Montgomery form, that is, 1·RR reduced.
			Ctx.bn[9].Digits[0] = 1;
			Ctx.bn[9].Length = 1;
			LMModMult(Ctx.bn[9], MontCtx.RR, MontCtx, Ctx, R);
			for(;;)
			{
				if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
				{
					return result;
				}
				
				// A zero bit costs one squaring; reaching bit 0 ends the scan.
				if (!SBMath.__Global.LBitSet(P, wend))
				{
					if (v == 0)
					{
						LMModMult(R, R, MontCtx, Ctx, Ctx.bn[6]);
						SBMath.__Global.LCopy(ref R, Ctx.bn[6]);
					}
					
					if (wend == 0)
						break;
					
					wend--;
					continue;
				}
				
				// The window starts at set bit wend and ends at the lowest set bit within w bits,
				// so bits is odd and wstart is the width minus one.
				bits = 1;
				wstart = 0;
				int lastOffset = w - 1;
				for (i = 1; i <= lastOffset; i++)
				{
					if (wend - i < 0)
						break;
					if (SBMath.__Global.LBitSet(P, wend - i))
					{
						// Example with w=3 and bits 1,0,1 from wend down: i=2 gives bits = 5 and
						// wstart = 2, so R is squared three times and then multiplied by Am[2] =
						// A^5.
						bits = bits << (i - wstart);
						bits |= 1;
						wstart = i;
					}
				}
				
				b = wstart + 1;
				if (v == 0)
				{
					for (i = 0; i <= b - 1; i++)
					{
						if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
						{
							return result;
						}
						LMModMult(R, R, MontCtx, Ctx, Ctx.bn[7]);
						SBMath.__Global.LCopy(ref R, Ctx.bn[7]);
					}
				}
				
				LMModMult(R, Am[bits >> 1], MontCtx, Ctx, Ctx.bn[7]);
				SBMath.__Global.LCopy(ref R, Ctx.bn[7]);
				
				// A negative wend means the window included bit 0.
				wend -= wstart + 1;
				v = 0;
				if (wend < 0)
					break;
			}
			
			// Converts R out of Montgomery form and trims its leading zero words.
			LFromMont(R, Ctx.bn[8], MontCtx, Ctx);
			SBMath.__Global.LCopy(ref R, Ctx.bn[8]);
			SBMath.__Global.LTrim(ref R);
			LDestroyExp(MontCtx);
			{
				int lastSlot = 15;
				for (i = 0; i <= lastSlot; i++)
				{
					if (Am[i] != null)
						SBMath.__Global.LDestroy(ref Am[i]);
				}
			}
			return true;
		}
	}
	
}
