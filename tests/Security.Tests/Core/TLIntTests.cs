using SBMath;
using Xunit;
using MathG = SBMath.__Global;
using UtilsG = SBUtils.__Global;

namespace Security.Tests.Core
{
	public class TLIntTests
	{
		const string Modulus = "C5A3F1E2D4B6978812345678ABCDEF0123456789FEDCBA9876543210F0E1D2C3B4A5968778695A4B3C2D1E0F1122334455667789";
		const string Base = "1234567890ABCDEF1234567890ABCDEF";

		static TLInt Hex(string S)
		{
			TLInt Result;
			MathG.LCreate(out Result);
			MathG.LInit(ref Result, S);
			return Result;
		}

		[Fact]
		public void ModularPowerMatchesKnownValues()
		{
			TLInt R;
			MathG.LCreate(out R);
			MathG.LMModPower(Hex(Base), Hex("00010001"), Hex(Modulus), ref R, null, null, false);
			Assert.Equal("7F3C3FA70C5B48F7EFC25C59845F73997ED7F01BDC29B36311A6188AF44AA4F218741A0181684F42B705338E2765AFB730B81866", MathG.LToStr(R));
			// the progress-driven path and the SSH Montgomery ladder give the same value
			int Calls = 0;
			MathG.LMModPower(Hex(Base), Hex("DEADBEEFCAFEBABE0123456789ABCDEF"), Hex(Modulus), ref R, D => { Calls++; return true; }, null, false);
			Assert.Equal("AE906BCEEF4F63B6B9735B37CE6B5284F51851B49DA7CF5D4202C8AF0FEEB07123BC7251920B2327557805D74440F70EC9917FA5", MathG.LToStr(R));
			Assert.True(Calls > 0);
			TLInt M;
			MathG.LCreate(out M);
			SBSSHMath.__Global.LSSHModPower(Hex(Base), Hex("DEADBEEFCAFEBABE0123456789ABCDEF"), Hex(Modulus), M);
			Assert.Equal(MathG.LToStr(R), MathG.LToStr(M));
		}

		[Fact]
		public void CanceledPowerRaisesOrReturnsFalse()
		{
			TLInt R;
			MathG.LCreate(out R);
			Assert.False(MathG.LMModPower(Hex(Base), Hex("00010001"), Hex(Modulus), ref R, D => false, null, false));
			Assert.Throws<EElMathException>(() => MathG.LMModPower(Hex(Base), Hex("00010001"), Hex(Modulus), ref R, D => false, null, true));
		}

		[Fact]
		public void GcdGivesInverseOnlyForCoprimeValues()
		{
			TLInt G, I;
			MathG.LCreate(out G);
			MathG.LCreate(out I);
			MathG.LGCD(Hex("11"), Hex("C30"), ref G, ref I);
			Assert.Equal("1", MathG.LToStr(G));
			Assert.Equal("AC1", MathG.LToStr(I)); // 17 * 2753 = 1 mod 3120
			MathG.LGCD(Hex("1CE"), Hex("42F"), ref G, ref I);
			Assert.Equal("15", MathG.LToStr(G)); // gcd(462, 1071) = 21
			Assert.True(MathG.LNull(I));
		}

		[Fact]
		public void ArithmeticCarriesAcrossDigits()
		{
			TLInt A = Hex("FFFFFFFFFFFFFFFF"), R;
			MathG.LCreate(out R);
			MathG.LAdd(A, Hex("1"), ref R);
			Assert.Equal("10000000000000000", MathG.LToStr(R));
			Assert.Equal(3, R.Length);
			MathG.LSub(R, Hex("1"), ref R);
			Assert.Equal(2, R.Length);
			MathG.LMult(A, A, ref R);
			Assert.Equal("FFFFFFFFFFFFFFFE0000000000000001", MathG.LToStr(R));
			TLInt Q, M;
			MathG.LCreate(out Q);
			MathG.LCreate(out M);
			MathG.LDiv(R, Hex("10001"), ref Q, ref M);
			MathG.LMult(Q, Hex("10001"), ref A);
			MathG.LAdd(A, M, ref A);
			Assert.True(MathG.LEqual(A, R));
			MathG.LShlNum(Hex("1"), Q, 100);
			Assert.Equal(101u, MathG.LBitCount(Q));
			Assert.True(MathG.LBitSet(Q, 100) && !MathG.LBitSet(Q, 99));
		}

		[Fact]
		public void PrimeTestsKnowPrimesAndComposites()
		{
			Assert.True(MathG.LIsPrime(Hex("7FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF"), null, null, false)); // 2^127 - 1
			// (2^61 - 1) * (2^89 - 1): no small factor, only Miller-Rabin finds it composite
			Assert.False(MathG.LIsPrime(Hex("3FFFFFFFFFFFFFFDFFFFFFE000000000000001"), null, null, false));
			Assert.False(MathG.LIsPrime(Hex("231"), null, null, false)); // 561, a Carmichael number
			TLInt P;
			MathG.LCreate(out P);
			MathG.LGenPrime(P, 8, true, null, null, false);
			Assert.Equal(256u, MathG.LBitCount(P));
			Assert.True(MathG.LBitSet(P, 254));
			Assert.True(MathG.LIsPrime(P, null, null, false));
		}

		[Fact]
		public void ByteArraysRoundTripWithoutLeadingZeroes()
		{
			TLInt A = null;
			UtilsG.PointerToLInt(ref A, new byte[] { 0, 0, 1, 2, 3, 4, 5 });
			Assert.Equal("102030405", MathG.LToStr(A));
			byte[] Buf = new byte[2];
			int Size = Buf.Length;
			UtilsG.LIntToPointer(A, ref Buf, ref Size);
			Assert.Equal(5, Size); // too small: only the size needed is told
			Buf = new byte[Size];
			UtilsG.LIntToPointer(A, ref Buf, ref Size);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Buf);
		}
	}
}
