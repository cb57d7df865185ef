/*
 * Implements DSA key generation, signing, signature checking, key validation and private-key
 * encoding on top of the TLInt big-integer routines. Every method follows the same pattern: it
 * creates TLInt registers with LCreate, loads byte arrays with PointerToLInt, runs the modular
 * arithmetic, writes results back with LIntToPointer and releases each register with LDestroy.
 * Outputs follow a size contract: if a caller's size is too small, the method sets the ref sizes
 * to the required values and returns false before writing any output array. Generate and
 * GenerateEx produce domain parameters and a key pair that Sign, SignEx, ValidateSignature and
 * IsValidKey then use. DecodePrivateKey tries two ASN.1 layouts in turn.
 */
using System;
using System.Runtime.InteropServices;

namespace SBDSA
{

using SBMath;

/// <summary>
/// The members are all static and share no fields, so each call works only on its own local
/// registers.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class __Global
{

/// <summary>
/// Makes a 160-bit candidate Q from two HashSHA1 digests of a 25-byte register XORed together.
/// Callers loop on LIsPrime until a prime comes out, passing the same Seed each time so the last
/// random register carries over; Seed must hold at least 25 bytes.
/// </summary>
internal static void GenerateDSAQ(ref TLInt Q, ref byte[] Seed)
{
	// Reg is the 25-byte hash input; LastReg receives the 20-byte XOR of the two digests.
	byte[] Reg = new byte[25];
	byte[] LastReg = new byte[20];
	
	// Reseeds the shared generator from the clock before the 25 bytes are drawn.
	SBRandom.__Global.SBRndSeedTime();
	ushort i;
	// Upper is inclusive and is bumped by one inside the guard, so the do-while runs i = 0..24 and
	// fills every byte of Reg.
	int Upper = 24;
	i = 0;
	if (i <= Upper)
	{
		Upper++;
		do
		{
			Reg[i] = (byte)SBRandom.__Global.SBRndGenerate(256);
	
			i++;
		} while (!(i == Upper));
	}
	// The first digest covers the random register as drawn; the second covers it after its last
	// byte is overwritten below.
	SBUtils.TMessageDigest160 reg0 = SBSHA.__Global.HashSHA1(Reg, 25);
	// The byte cast wraps, so a Seed byte of 255 gives 0 here.
	Reg[24] = (byte)(Seed[24] + 1);
	SBUtils.TMessageDigest160 reg1 = SBSHA.__Global.HashSHA1(Reg, 25);
	// Both digests are flattened to bytes so they can be XORed byte by byte; only the first 20
	// bytes of each are used.
	byte[] Array0 = SBUtils.__Global.StructureToByteArray(reg0);
	byte[] Array1 = SBUtils.__Global.StructureToByteArray(reg1);
	ushort i0;
	int Upper0 = 19;
	i0 = 0;
	if (i0 <= Upper0)
	{
		Upper0++;
		do
		{
			LastReg[i0] = (byte)(Array0[i0] ^ Array1[i0]);
	
			i0++;
		} while (!(i0 == Upper0));
	}
	// Setting the top bit gives the value exactly 160 bits, and setting the low bit makes it odd,
	// so only odd 160-bit numbers reach the primality test.
	LastReg[0] = (byte)(LastReg[0] | 0x80);
	LastReg[19] = (byte)(LastReg[19] | 1);
	SBUtils.__Global.PointerToLInt(ref Q, LastReg, 20);
	// The random register is copied into Seed so the next call starts from it.
	SBUtils.__Global.Move(Reg, 0, Seed, 0, 25);
}

/// <summary>
/// Builds a P candidate from Q times a random even multiplier B. B gets (Bits - 160) / 8 random
/// bytes so that Q*B is about Bits long; example: Bits = 1024 gives 108 bytes, 864 bits, and 864 +
/// 160 = 1024. B is a ref parameter and keeps the multiplier, which Generate later uses as the
/// exponent for G.
/// </summary>
internal static void GenerateDSAP(ref TLInt P, TLInt Q, ref TRC4RandomContext RandCtx, ref TLInt B, int Bits)
{
	TLInt QB = default;
	TLInt DP = default;
	SBMath.__Global.LCreate(out QB);
	SBMath.__Global.LCreate(out DP);
	SBMath.__Global.LRandom(ref RandCtx, B, (Bits - 160) / 8);
	// Clearing bit 0 of the lowest digit makes B even.
	B.Digits[0] = B.Digits[0] & (~1u);
	SBMath.__Global.LMult(Q, B, ref QB);
	SBMath.__Global.LAdd(QB, DP, ref P);
	// Only the two temporaries are released; P and B belong to the caller.
	SBMath.__Global.LDestroy(ref QB);
	SBMath.__Global.LDestroy(ref DP);
}

/// <summary>
/// Checks a DSA signature (R, S) over Hash against P, Q, G and Y; a null array loads with length
/// zero. It computes w = S^-1 mod Q, u1 = Hash*w mod Q and u2 = R*w mod Q, and accepts when ((G^u1
/// * Y^u2) mod P) mod Q equals R. Registers are reused as inputs stop being needed: SLInt ends as
/// u1, HashLInt as u2 and GLInt as Y^u2.
/// </summary>
public static bool ValidateSignature(byte[] Hash, byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] R, byte[] S)
{
	bool result = false;
	TLInt HashLInt = default;
	TLInt PLInt = default;
	TLInt QLInt = default;
	TLInt GLInt = default;
	TLInt YLInt = default;
	TLInt RLInt = default;
	TLInt SLInt = default;
	// k1 and k6 are scratch registers; after LGCD, k6 holds the value the code uses as S^-1 mod Q.
	TLInt k1 = default;
	TLInt k6 = default;
	int k7 = default;
	SBMath.__Global.LCreate(out HashLInt);
	SBMath.__Global.LCreate(out PLInt);
	SBMath.__Global.LCreate(out QLInt);
	SBMath.__Global.LCreate(out GLInt);
	SBMath.__Global.LCreate(out YLInt);
	SBMath.__Global.LCreate(out RLInt);
	SBMath.__Global.LCreate(out SLInt);
	SBMath.__Global.LCreate(out k1);
	SBMath.__Global.LCreate(out k6);

	SBUtils.__Global.PointerToLInt(ref HashLInt, Hash, (Hash == null) ? 0 : Hash.Length);
	SBUtils.__Global.PointerToLInt(ref PLInt, P, (P == null) ? 0 : P.Length);
	SBUtils.__Global.PointerToLInt(ref QLInt, Q, (Q == null) ? 0 : Q.Length);
	SBUtils.__Global.PointerToLInt(ref GLInt, G, (G == null) ? 0 : G.Length);
	SBUtils.__Global.PointerToLInt(ref YLInt, Y, (Y == null) ? 0 : Y.Length);
	SBUtils.__Global.PointerToLInt(ref RLInt, R, (R == null) ? 0 : R.Length);
	SBUtils.__Global.PointerToLInt(ref SLInt, S, (S == null) ? 0 : S.Length);
	
	// Hash(Message,q) – retains only the leftmost order-of-q bits of the hash.
	k7 = (int)(SBMath.__Global.LBitCount(HashLInt)-SBMath.__Global.LBitCount(QLInt));
    // k7 is how many bits the hash has beyond Q's bit length; example: a 256-bit hash and a
    // 160-bit Q give k7 = 96, so the hash is shifted right by 96 and its leftmost 160 bits remain.
    // When k7 is zero or negative the hash is used as it is.
    if (k7 > 0)
    {
        SBMath.__Global.LShrNum(HashLInt, ref k1, (uint)k7);
        // LShrNum writes into k1, so the shifted value is copied back into HashLInt.
        SBMath.__Global.LCopy(ref HashLInt, k1);
    }

    // Calculate u1 = H(m)/S
    SBMath.__Global.LGCD(SLInt, QLInt, ref k1, ref k6);
    SBMath.__Global.LMult(HashLInt, k6, ref k1);
    // u1 is stored over S, which is not needed once its inverse is known.
    SBMath.__Global.LMod(k1, QLInt, ref SLInt);

    // Calculate u2 = R/S
    SBMath.__Global.LMult(RLInt, k6, ref k1);
    // u2 is stored over the hash, which is not needed after u1.
    SBMath.__Global.LMod(k1, QLInt, ref HashLInt);

    // Calculate (((G[u1]*Y[u2]) mod P) mod Q) and compare it with R
    SBMath.__Global.LMModPower(GLInt, SLInt, PLInt, ref k1, null, null, false);
    // G has been used, so Y^u2 mod P is stored over it.
    SBMath.__Global.LMModPower(YLInt, HashLInt, PLInt, ref GLInt, null, null, false);
    SBMath.__Global.LMult(GLInt, k1, ref SLInt);
    SBMath.__Global.LMod(SLInt, PLInt, ref k1);
    SBMath.__Global.LMod(k1, QLInt, ref SLInt);
    // Only exact equality with R gives true; the registers are released after this whatever the
    // outcome.
    result = SBMath.__Global.LEqual(SLInt, RLInt);
	
	SBMath.__Global.LDestroy(ref HashLInt);
	SBMath.__Global.LDestroy(ref PLInt);
	SBMath.__Global.LDestroy(ref QLInt);
	SBMath.__Global.LDestroy(ref GLInt);
	SBMath.__Global.LDestroy(ref YLInt);
	SBMath.__Global.LDestroy(ref RLInt);
	SBMath.__Global.LDestroy(ref SLInt);
	SBMath.__Global.LDestroy(ref k1);
	SBMath.__Global.LDestroy(ref k6);	

	return result;
}

/// <summary>
/// Generates a 160-bit Q, a Bits-long P, a generator G, a private X and the public Y = G^X mod P. Q
/// comes from repeated GenerateDSAQ calls until it is prime. P comes from repeated GenerateDSAP
/// calls on one RC4 context until it exceeds the bound in LTmp and is prime. G is a random H raised
/// to the multiplier that the accepted P candidate left in LB.
/// </summary>
public static bool Generate(int Bits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, 
  ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
{ 
	TLInt LP = default; 
	TLInt LQ = default;
	TLInt LH = default;
	TLInt LW = default;
	TLInt LG = default;
	TLInt LZ = default;
	TLInt LB = default;
	TLInt LTmp = default;
	// Key generator registers
	byte[] DataReg = new byte[25];
	
	TRC4RandomContext RandCtx = default;
    // P, Y, G and X each need Bits/8 bytes and Q needs 20; if any one is short, all sizes are set
    // to the required values and false is returned before any register exists. Example: Bits =
    // 1024 asks for 128 bytes each.
    if ((PSize < (Bits >> 3)) || (YSize < (Bits >> 3)) || (GSize < (Bits >> 3)) || (XSize < (Bits >> 3)) || (QSize < 20))
    {
        PSize = (Bits >> 3);
        YSize = PSize;
        GSize = PSize;
        XSize = PSize;
        QSize = 20;
        return false;
    }

	SBMath.__Global.LCreate(out LQ);
	SBMath.__Global.LCreate(out LP);
	SBMath.__Global.LCreate(out LH);
	SBMath.__Global.LCreate(out LW);
	SBMath.__Global.LCreate(out LG);
	SBMath.__Global.LCreate(out LZ);
	SBMath.__Global.LCreate(out LB);
	SBMath.__Global.LCreate(out LTmp);

	// LTmp becomes LB shifted left by Bits - 1 and is the bound each accepted P must exceed.
	SBMath.__Global.LShlNum(LB, LTmp, Bits-1);
	// Generate the random string.
	do
	{
		// DataReg carries the last random register from one Q attempt to the next.
		GenerateDSAQ(ref LQ, ref DataReg);
	}
	while (!(SBMath.__Global.LIsPrime(LQ, null, null, false)));
	// Generate the big prime number P.
	SBMath.__Global.LRC4Init(ref RandCtx);
	do
	{
		// Each attempt draws a fresh even multiplier into LB, so after the loop LB belongs to the
		// accepted P.
		GenerateDSAP(ref LP, LQ, ref RandCtx, ref LB, Bits);
	}
	while (!(SBMath.__Global.LGreater(LP, LTmp) && SBMath.__Global.LIsPrime(LP, null, null, false)));
	// Generate random generator ^(p-1)/q
	SBMath.__Global.LRandom(ref RandCtx, LH, LP.Length * 4 - (int)SBRandom.__Global.SBRndGenerate((uint)(LP.Length * 2)) - 1);
	// G = H^B mod P, using the multiplier of the accepted P.
	SBMath.__Global.LMModPower(LH, LB, LP, ref LG, null, null, false);
	// X is computed as (random mod (Q - 1)) + 1, which keeps it in 1..Q-1: a remainder of 0 gives
	// 1 and a remainder of Q - 2 gives Q - 1.
	SBMath.__Global.LCopy(ref LTmp, LQ);
	SBMath.__Global.LDec(ref LTmp);
	// The random value has 28 bytes, longer than the 20-byte Q it is reduced by.
	SBUtils.__Global.SBRndGenerateLInt(LH, 20 + 8);
	SBMath.__Global.LMod(LH, LTmp, ref LW);
	SBMath.__Global.LInc(ref LW);
	// Y = G^X mod P is the public key.
	SBMath.__Global.LMModPower(LG, LW, LP, ref LZ, null, null, false);
	// Return the data
	SBUtils.__Global.LIntToPointer(LP, ref P, ref PSize);
	SBUtils.__Global.LIntToPointer(LG, ref G, ref GSize);
	SBUtils.__Global.LIntToPointer(LQ, ref Q, ref QSize);
	SBUtils.__Global.LIntToPointer(LZ, ref Y, ref YSize);
	SBUtils.__Global.LIntToPointer(LW, ref X, ref XSize);
	bool result = true;
	SBMath.__Global.LDestroy(ref LB);
	SBMath.__Global.LDestroy(ref LTmp);
	SBMath.__Global.LDestroy(ref LH);
	SBMath.__Global.LDestroy(ref LW);
	SBMath.__Global.LDestroy(ref LQ);
	SBMath.__Global.LDestroy(ref LP);
	SBMath.__Global.LDestroy(ref LZ);
	SBMath.__Global.LDestroy(ref LG);
	return result;
}

/// <summary>
/// Runs the same generation as the overload above, adds a progress callback that can cancel, and
/// encodes the result into PrivateKeyBlob. Cancellation is polled once per Q attempt and once per P
/// attempt, and the two long exponentiations receive ProgressFunc. A try/finally releases every
/// register on each return path.
/// </summary>
public static bool Generate(int Bits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize,
	ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize, ref byte[] PrivateKeyBlob, ref int PrivateKeyBlobSize, SBMath.TSBMathProgressFunc ProgressFunc = null, object Data = null)
{
	TLInt LP = default;
	TLInt LQ = default;
	TLInt LH = default;
	TLInt LW = default;
	TLInt LG = default;
	TLInt LZ = default;
	TLInt LB = default;
	TLInt LTmp = default;
	// Key generator registers
	byte[] DataReg = new byte[25];
	
	TRC4RandomContext RandCtx = default;
	int OutSize = 0;
	SBASN1Tree.TElASN1SimpleTag FieldTag;
	int PSizeMax = (Bits >> 3);
	// The blob needs room for four P-sized integers plus fixed extra bytes; example: Bits = 1024
	// gives 128*4 + 21 + 64 = 597 bytes.
	OutSize = PSizeMax * 4 + 21 + 64;
    // The same size contract as the other overload, extended to the blob; every size is reported
    // when any one is short.
    if ((PSize < PSizeMax) || (YSize < PSizeMax) || (GSize < PSizeMax) || (XSize < PSizeMax) || (QSize < 20) || (PrivateKeyBlobSize < OutSize))
    {
        PSize = (Bits >> 3);
        YSize = PSize;
        GSize = PSize;
        XSize = PSize;
        QSize = 20;
        PrivateKeyBlobSize = OutSize;
        return false;
    }
    bool result = false;
	SBMath.__Global.LCreate(out LQ);
	SBMath.__Global.LCreate(out LP);
	SBMath.__Global.LCreate(out LH);
	SBMath.__Global.LCreate(out LW);
	SBMath.__Global.LCreate(out LG);
	SBMath.__Global.LCreate(out LZ);
	SBMath.__Global.LCreate(out LB);
	SBMath.__Global.LCreate(out LTmp);
	
	try
	{
		SBMath.__Global.LShlNum(LB, LTmp, Bits-1);
		// Generate the random string.
		do
		{
			GenerateDSAQ(ref LQ, ref DataReg);
			// Cancellation is checked after each candidate and before its primality test;
			// returning here still runs the finally.
			if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
			{
				return result;
			}

		}
		while (!(SBMath.__Global.LIsPrime(LQ, null, null, false)));
	    // Generate the big prime number P.
		SBMath.__Global.LRC4Init(ref RandCtx);
		do
		{
		    // Checked before each P attempt, so a cancel stops the search before the next
		    // candidate is built.
		    if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
		    {
		        return result;
		    }
		    GenerateDSAP(ref LP, LQ, ref RandCtx, ref LB, Bits);
		}
		while (!(SBMath.__Global.LGreater(LP, LTmp) && SBMath.__Global.LIsPrime(LP, null, null, false)));
	    // Generate random generator ^(p-1)/q
		SBMath.__Global.LRandom(ref RandCtx, LH, LP.Length * 4 - (int)SBRandom.__Global.SBRndGenerate((uint)(LP.Length * 2)) - 1);
		// Any exception from these steps is caught and turns into a false result; the finally
		// still releases the registers.
		try
		{
			SBMath.__Global.LMModPower(LH, LB, LP, ref LG, ProgressFunc, Data, true);
			SBMath.__Global.LCopy(ref LTmp, LQ);
			SBMath.__Global.LDec(ref LTmp);
			SBUtils.__Global.SBRndGenerateLInt(LH, 20 + 8);
			SBMath.__Global.LMod(LH, LTmp, ref LW);
			SBMath.__Global.LInc(ref LW);
			SBMath.__Global.LMModPower(LG, LW, LP, ref LZ, ProgressFunc, Data, true);
		}
		catch 
		{
			return result;
		}
		// Return the data
		SBUtils.__Global.LIntToPointer(LP, ref P, ref PSize);
		SBUtils.__Global.LIntToPointer(LG, ref G, ref GSize);
		SBUtils.__Global.LIntToPointer(LQ, ref Q, ref QSize);
		SBUtils.__Global.LIntToPointer(LZ, ref Y, ref YSize);
		SBUtils.__Global.LIntToPointer(LW, ref X, ref XSize);
		// Builds an ASN.1 SEQUENCE (tag 48) of six INTEGERs (tag 2): version 0, then P, Q, G, Y
		// and X, the layout DecodePrivateKeyClassic accepts.
		var SequenceTag = new SBASN1Tree.TElASN1ConstrainedTag();
		SequenceTag.TagId = 48;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		// The version INTEGER holds a single zero byte.
		byte[] Content = FieldTag.Content;
		SBUtils.__Global.SetLength(ref Content, 1);
		Content[0] = 0;
		FieldTag.Content = Content;
		// Content is dropped so the next SetLength starts from null rather than from the array now
		// held by the version tag.
		Content = null;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		// A first byte of 0x80 or more would read as a negative DER INTEGER, so a zero byte is
		// prepended; example: P starting 0xC3 is stored as 00 C3 ..., while P starting 0x5A is
		// stored unchanged.
		if (P[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref Content, ((P == null) ? 0 : P.Length) + 1);
			Content[0] = 0;
			SBUtils.__Global.Move(P, 0, Content, 1, (P == null) ? 0 : P.Length);
		}
		else
		{
			SBUtils.__Global.SetLength(ref Content, (P == null) ? 0 : P.Length);
			SBUtils.__Global.Move(P, 0, Content, 0, (P == null) ? 0 : P.Length);
		}
		FieldTag.Content = Content;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		SBUtils.__Global.SetLength(ref Content, 0);
		// The same sign-byte rule as for P.
		if (Q[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref Content, ((Q == null) ? 0 : Q.Length) + 1);
			Content[0] = 0;
			SBUtils.__Global.Move(Q, 0, Content, 1, (Q == null) ? 0 : Q.Length);
		}
		else
		{
			SBUtils.__Global.SetLength(ref Content, (Q == null) ? 0 : Q.Length);
			SBUtils.__Global.Move(Q, 0, Content, 0, (Q == null) ? 0 : Q.Length);
		}
		FieldTag.Content = Content;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		SBUtils.__Global.SetLength(ref Content, 0);
		// The same sign-byte rule as for P.
		if (G[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref Content, ((G == null) ? 0 : G.Length) + 1);
			Content[0] = 0;
			SBUtils.__Global.Move(G, 0, Content, 1, (G == null) ? 0 : G.Length);
		}
		else
		{
			SBUtils.__Global.SetLength(ref Content, (G == null) ? 0 : G.Length);
			SBUtils.__Global.Move(G, 0, Content, 0, (G == null) ? 0 : G.Length);
		}
		FieldTag.Content = Content;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		SBUtils.__Global.SetLength(ref Content, 0);
		// The same sign-byte rule as for P.
		if (Y[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref Content, ((Y == null) ? 0 : Y.Length) + 1);
			Content[0] = 0;
			SBUtils.__Global.Move(Y, 0, Content, 1, (Y == null) ? 0 : Y.Length);
		}
		else
		{
			SBUtils.__Global.SetLength(ref Content, (Y == null) ? 0 : Y.Length);
			SBUtils.__Global.Move(Y, 0, Content, 0, (Y == null) ? 0 : Y.Length);
		}
		FieldTag.Content = Content;
		FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		FieldTag.TagId = 2;
		SBUtils.__Global.SetLength(ref Content, 0);
		// The same sign-byte rule as for P.
		if (X[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref Content, ((X == null) ? 0 : X.Length) + 1);
			Content[0] = 0;
			SBUtils.__Global.Move(X, 0, Content, 1, (X == null) ? 0 : X.Length);
		}
		else
		{
			SBUtils.__Global.SetLength(ref Content, (X == null) ? 0 : X.Length);
			SBUtils.__Global.Move(X, 0, Content, 0, (X == null) ? 0 : X.Length);
		}
		FieldTag.Content = Content;
		// The method's result is whatever SaveToBuffer returns for the blob.
		result = SequenceTag.SaveToBuffer(ref PrivateKeyBlob, ref PrivateKeyBlobSize);
	}
	finally
	{
		SBMath.__Global.LDestroy(ref LB);
		SBMath.__Global.LDestroy(ref LTmp);
		SBMath.__Global.LDestroy(ref LQ);
		SBMath.__Global.LDestroy(ref LP);
		SBMath.__Global.LDestroy(ref LH);
		SBMath.__Global.LDestroy(ref LW);
		SBMath.__Global.LDestroy(ref LG);
		SBMath.__Global.LDestroy(ref LZ);
	}
	return result;
}

/// <summary>
/// Generates domain parameters with a QBits-long Q and a PBits-long P, then a key pair. Q comes
/// from hashing a random seed with a digest length chosen from QBits. P is searched by hashing
/// successive increments of that seed into a PBits-long value and adjusting it so that P mod 2Q
/// equals 1. If 4096 counter steps yield no prime P, the search restarts with a new Q. Cancellation
/// is polled only in the Q and P loops.
/// </summary>
public static bool GenerateEx(int PBits, int QBits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G,
	ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize, 
	SBMath.TSBMathProgressFunc ProgressFunc = null, object Data = null)
{
	TLInt Pl = default;
	TLInt Ql = default;
	TLInt Jl = default;
	TLInt PResult = default;
	TLInt G0 = default;
	TLInt G1 = default;
	TLInt G2 = default;
	TLInt One = default;
	TLInt RegL = default;
	TLInt RegY = default;
	byte[] Seed = null;
	byte[] SHABuffer = null;
	byte[] PADBuffer = null;
	int SHAReset = 0;
	int i = 0;
	int j = 0;
	int setter = 0;
	int UpperI = 0;
	int UpperJ = 0;
	SBHashFunction.TElHashFunction SHA = null;
	// QBits must be 160..512 and a multiple of 8, and PBits a multiple of 32; these failures
	// return false without reporting sizes.
	if ((QBits > 512) || (QBits < 160) || ((PBits & 0x1f) != 0) || ((QBits & 7) != 0))
    {
		return false;
    }

    // P, Y and G need PBits/8 bytes, Q and X need QBits/8; example: PBits = 2048 and QBits = 256
    // ask for 256 and 32 bytes.
    if ((PSize < (PBits >> 3)) || (YSize < (PBits >> 3)) || (GSize < (PBits >> 3)) || (XSize < (QBits >> 3)) || (QSize < (QBits >> 3)))
    {
        PSize = (PBits >> 3);
        QSize = (QBits >> 3);
        YSize = PSize;
        GSize = PSize;
        XSize = QSize;
	    return false;
    }
    bool result = false;
	SBMath.__Global.LCreate(out Ql);
	SBMath.__Global.LCreate(out PResult);
	SBMath.__Global.LCreate(out G0);
	SBMath.__Global.LCreate(out G2);
	SBMath.__Global.LCreate(out G1);
	SBMath.__Global.LCreate(out Jl);
	SBMath.__Global.LCreate(out Pl);
	SBMath.__Global.LCreate(out RegY);
	SBMath.__Global.LCreate(out RegL);
	SBMath.__Global.LCreate(out One);	
	// RegY is One shifted left by PBits - 1 and is added to every P candidate to set its high
	// part.
	SBMath.__Global.LShlNum(One, RegY, PBits - 1);

	// SHAReset is the digest length in bytes matched to QBits: exactly 160 uses 20, up to 224 uses
	// 28, up to 256 uses 32, up to 384 uses 48 and anything larger 64. The numeric argument
	// selects the hash function used with that length.
	if (QBits == 160)
    {
		SHAReset = 20;
		SHA = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCustomCryptoProvider)null);
    }
    else if (QBits <= 224)
    {
        SHAReset = 28;
		SHA = new SBHashFunction.TElHashFunction(28935, (SBCryptoProv.TElCustomCryptoProvider)null);
    }
    else if (QBits <= 256)
    {
        SHAReset = 32;
		SHA = new SBHashFunction.TElHashFunction(28932, (SBCryptoProv.TElCustomCryptoProvider)null);
    }
    else if (QBits <= 384)
    {
        SHAReset = 48;
		SHA = new SBHashFunction.TElHashFunction(28933, (SBCryptoProv.TElCustomCryptoProvider)null);
    }
    else
    {
        SHAReset = 64;
		SHA = new SBHashFunction.TElHashFunction(28934, (SBCryptoProv.TElCustomCryptoProvider)null);
    }
	// Seed holds one digest length and is later reused to hold each re-encoded counter.
	Seed = new byte[SHAReset];	
	bool bFullCycleComplete = false;
	while (!bFullCycleComplete)
    {
        do
        {
        	// Each Q attempt hashes a fresh random seed of SHAReset bytes.
        	SHA.Reset();
			SBRandom.__Global.SBRndGenerate(Seed, 0, SHAReset);
			SHA.Update(Seed, 0, SHAReset);
    	    SHABuffer = SHA.Finish();
        	// A digest exactly QBits long becomes Q directly; otherwise it is shifted right by the
        	// surplus; example: QBits = 200 selects 28 bytes, 224 bits, and the shift is 24.
        	if ((SHAReset << 3) == QBits)
            {
				SBUtils.__Global.PointerToLInt(ref Ql, SHABuffer, 0, SHAReset);
            }
	        else
       	    {
				 SBUtils.__Global.PointerToLInt(ref Pl, SHABuffer, 0, SHAReset);
                 SBMath.__Global.LShrNum(Pl, ref Ql, (uint)((SHAReset << 3) - QBits));
             }

	         // Makes Q odd and sets its top bit so it is exactly QBits long before the primality
	         // test.
	         Ql.Digits[0] = (uint)(Ql.Digits[0] | 1);
      	     // C# masks an int shift count to its low five bits, so this sets bit (QBits - 1) mod
      	     // 32 of the top digit; example: QBits = 200 gives digit index 6 and bit 7, which is
      	     // bit 199 overall.
      	     Ql.Digits[(QBits + 31) / 32 - 1] = (uint)(Ql.Digits[(QBits + 31) / 32 - 1] | (1 << (QBits - 1)));

            if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
            {
                return result;
            }
		}    
        while (!(SBMath.__Global.LIsPrime(Ql, null, null, false)));

		// Jl starts from the seed that produced Q and is incremented before every hash, so the
		// blocks come from seed+1, seed+2 and so on.
		SBUtils.__Global.PointerToLInt(ref Jl, Seed, 0, SHAReset);
		// setter is how many digests are needed to cover PBits, rounded up; example: PBits = 1024
		// with 20-byte digests gives (1024 + 159) / 160 = 7 blocks, 140 bytes.
		setter = (((PBits + (SHAReset << 3)) - 1) / (SHAReset << 3));
        PADBuffer = new byte[SHAReset * setter];

		// The outer do-while runs i = 0..4095, so each Q gets at most 4096 P candidates.
		UpperI = 4095;
       	i = 0;
       	if (i <= UpperI)
       	{
       		UpperI = UpperI + 1;
           	do
         	{
         		UpperJ = setter - 1;
       			j = 0;
       			if (j <= UpperJ)
       			{
       				UpperJ = UpperJ + 1;
           			do
         			{
						SBMath.__Global.LInc(ref Jl);
						// The counter is held to SHAReset bytes, SHAReset / 4 digits, so it wraps
						// instead of growing; the digit just past the new length is cleared.
						if (Jl.Length > SHAReset >> 2)
						{
							Jl.Length = SHAReset >> 2;
							Jl.Digits[Jl.Length+1-1] = 0;
						}	
						int SeedLen = SHAReset;
						// Only the SeedLen bytes of Seed written here are hashed.
						SBUtils.__Global.LIntToPointer(Jl, ref Seed, 0, ref SeedLen);
						SHA.Reset();						
						SHA.Update(Seed, 0, SeedLen);
						SHABuffer = SHA.Finish();	
						// Each digest fills the j-th SHAReset-byte slot of PADBuffer.
						SBUtils.__Global.Move(SHABuffer, 0, PADBuffer, j * SHAReset, SHAReset);
        				j = j + 1;
               		}    
               		while (!(j == UpperJ));
       		    }
               	SBUtils.__Global.PointerToLInt(ref Pl, PADBuffer, 0, setter * SHAReset);
       	    	// The digests are shifted right to leave PBits - 1 bits, and RegY then adds the
       	    	// top bit; example: 1120 bits with PBits = 1024 are shifted by 97, leaving 1023.
       	    	SBMath.__Global.LShrNum(Pl, ref PResult, (uint)((setter * SHAReset << 3) - PBits + 1)); 
          		SBMath.__Global.LAdd(PResult, RegY, ref Pl);         		
          		// One now serves as Q shifted left by one, 2Q, and the candidate X becomes X - (X
          		// mod 2Q - 1) so that P mod 2Q is 1; example: X = 100 and Q = 7 give 100 mod 14 =
          		// 2, so P = 99, and 99 mod 14 = 1.
          		SBMath.__Global.LCopy(ref One, Ql);
          		SBMath.__Global.LShl(ref One);
          		SBMath.__Global.LMod(Pl, One, ref RegL);
          		SBMath.__Global.LDec(ref RegL);
          		SBMath.__Global.LSub(Pl, RegL, ref PResult);

           		// The adjustment can shorten the value, so candidates below PBits - 1 bits are
           		// skipped without a primality test.
           		if ((int)(SBMath.__Global.LBitCount(PResult)) >= (PBits-1))
           		{
           			if (SBMath.__Global.LIsPrime(PResult, null, null, false))
           			{
           				// break leaves only the inner do-while; the outer while then stops because
           				// the flag is set.
           				bFullCycleComplete = true;
           				break;
           			}
           			// Cancellation is polled only after a full-length candidate fails the
           			// primality test.
           			if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
           			{
           				return result;
           			}
           		}
			    i = i + 1;        		
       		} 
           	while (!(i == UpperI));
       	}    	
	}

    // LDiv gives the quotient of P by Q in One, which equals (P - 1) / Q since P mod Q is 1; RegY
    // is overwritten straight after.
    SBMath.__Global.LDiv(PResult, Ql, ref One, ref RegY);
	bFullCycleComplete = false;	
	// G = h^((P - 1) / Q) mod P for a random h reduced mod P, retried until G has more than one
	// bit, which rules out 0 and 1.
	do
	{
		SBUtils.__Global.SBRndGenerateLInt(RegY, (PBits >> 3));
		SBMath.__Global.LMod(RegY, PResult, ref Pl);
		SBMath.__Global.LMModPower(Pl, One, PResult, ref G0, null, null, false);
		if (SBMath.__Global.LBitCount(G0) > 1)
        {
        	bFullCycleComplete = true;
        }
	}
	while (!(bFullCycleComplete));
	// X is computed as (random mod (Q - 1)) + 1, which puts it in 1..Q-1; the random value has
	// PBits/8 + 8 bytes.
	SBUtils.__Global.SBRndGenerateLInt(Pl, (PBits >> 3) + 8);
	SBMath.__Global.LCopy(ref One, Ql);
	SBMath.__Global.LDec(ref One);
	SBMath.__Global.LMod(Pl, One, ref G2);
	SBMath.__Global.LInc(ref G2);
	// Y = G^X mod P.
	SBMath.__Global.LMModPower(G0, G2, PResult, ref G1, null, null, false);
	// Return the data
	SBUtils.__Global.LIntToPointer(PResult, ref P, ref PSize);
	SBUtils.__Global.LIntToPointer(G0, ref G, ref GSize);
	SBUtils.__Global.LIntToPointer(Ql, ref Q, ref QSize);
	SBUtils.__Global.LIntToPointer(G1, ref Y, ref YSize);		
	SBUtils.__Global.LIntToPointer(G2, ref X, ref XSize);
	result = true;

	// FreeAndNil takes an object by ref, so the hash function goes through a temporary.
	object ShaObj = SHA;
	SBUtils.__Global.FreeAndNil(ref ShaObj);
	SHA = ShaObj as SBHashFunction.TElHashFunction;
	SBMath.__Global.LDestroy(ref Pl);
	SBMath.__Global.LDestroy(ref RegY);
	SBMath.__Global.LDestroy(ref One);
	SBMath.__Global.LDestroy(ref RegL);
	SBMath.__Global.LDestroy(ref PResult);
	SBMath.__Global.LDestroy(ref Ql);
	SBMath.__Global.LDestroy(ref G0);
	SBMath.__Global.LDestroy(ref G2);
	SBMath.__Global.LDestroy(ref G1);
	SBMath.__Global.LDestroy(ref Jl);
	return result;
}

/// <summary>
/// Signs Hash with DSA: k is drawn in 1..Q-1, R = (G^k mod P) mod Q and S = k^-1 * (Hash + X*R) mod
/// Q. Array lengths, zero for null, decide how much of each value is loaded. R and S are written
/// with a 20-byte size.
/// </summary>
public static bool Sign(byte[] Hash, byte[] P, int PSize, byte[] Q, int QSize, byte[] G, 
	int GSize, byte[] X, int XSize, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
{
	bool result = false;
	TLInt K = default;
	TLInt RLInt = default;
	TLInt SLInt = default;
	TLInt HashLInt = default;
	TLInt PLInt = default;
	TLInt GLInt = default;
	TLInt QLInt = default;
	TLInt XLInt = default;
	TLInt RegL = default;

	// Check that the given data is valid. 
	if ((RSize < (20)) || (SSize < (20)))
    {
        // Both required sizes are reported together, even when only one is short.
        RSize = 20;
        SSize = 20;
        return false;
    }

	SBMath.__Global.LCreate(out RLInt);
	SBMath.__Global.LCreate(out SLInt);
	SBMath.__Global.LCreate(out HashLInt);
	SBMath.__Global.LCreate(out PLInt);
	SBMath.__Global.LCreate(out GLInt);
	SBMath.__Global.LCreate(out QLInt);
	SBMath.__Global.LCreate(out K);
	SBMath.__Global.LCreate(out XLInt);
	SBMath.__Global.LCreate(out RegL);
		
	SBUtils.__Global.PointerToLInt(ref PLInt, P, (P == null) ? 0 : P.Length);
	SBUtils.__Global.PointerToLInt(ref GLInt, G, (G == null) ? 0 : G.Length);
	SBUtils.__Global.PointerToLInt(ref QLInt, Q, (Q == null) ? 0 : Q.Length);
	SBUtils.__Global.PointerToLInt(ref XLInt, X, (X == null) ? 0 : X.Length);
	// K first holds the hash; the same register later takes k^-1 and finally S.
	SBUtils.__Global.PointerToLInt(ref K, Hash, (Hash == null) ? 0 : Hash.Length);
	
	// 1. generate k - 0<k<q	
	SBMath.__Global.LCopy(ref RegL, QLInt);
	SBMath.__Global.LDec(ref RegL);
	// k comes from Q's byte length plus 8 random bytes, reduced mod Q - 1 and incremented, so 1 <=
	// k <= Q - 1; it is kept in HashLInt.
	SBUtils.__Global.SBRndGenerateLInt(RLInt, ((Q == null) ? 0 : Q.Length) + 8);
	SBMath.__Global.LMod(RLInt, RegL, ref HashLInt);
	SBMath.__Global.LInc(ref HashLInt);
	SBMath.__Global.LMModPower(GLInt, HashLInt, PLInt, ref RLInt, null, null, false);
	// SLInt holds R from here on.
	SBMath.__Global.LMod(RLInt, QLInt, ref SLInt);
	// X*R is left unreduced; the single reduction comes after the multiplication by k^-1.
	SBMath.__Global.LMult(XLInt, SLInt, ref RLInt);

	// 2. S = k^-1 * (H(m) + X*R) mod q
	SBMath.__Global.LAdd(RLInt, K, ref RegL);
	// The second LGCD output is used as k^-1 mod Q and replaces the hash in K.
	SBMath.__Global.LGCD(HashLInt, QLInt, ref RLInt, ref K);
	SBMath.__Global.LMult(K, RegL, ref RLInt);        
    // S = k^-1 * (Hash + X*R) mod Q, stored in K.
    SBMath.__Global.LMod(RLInt, QLInt, ref K);
        
    RSize = 20;
    SSize = 20;        
	SBUtils.__Global.LIntToPointer(SLInt, ref R, ref RSize);
	SBUtils.__Global.LIntToPointer(K, ref S, ref SSize);
	result = true;
	SBMath.__Global.LDestroy(ref SLInt);
	SBMath.__Global.LDestroy(ref PLInt);
	SBMath.__Global.LDestroy(ref QLInt);
	SBMath.__Global.LDestroy(ref HashLInt);
	SBMath.__Global.LDestroy(ref GLInt);
	SBMath.__Global.LDestroy(ref RLInt);
	SBMath.__Global.LDestroy(ref K);
	SBMath.__Global.LDestroy(ref XLInt);
	SBMath.__Global.LDestroy(ref RegL);
    return result;	
}

/// <summary>
/// Passes each array's length, zero for null, as its size to the full overload.
/// </summary>
public static bool Sign(byte[] Hash, byte[] P, byte[] Q, byte[] G, byte[] X, ref byte[] R, ref int RSize, 
  ref byte[] S, ref int SSize)
{
	return Sign(Hash, P, (P == null) ? 0 : P.Length, Q, (Q == null) ? 0 : Q.Length, G,
  (G == null) ? 0 : G.Length, X, (X == null) ? 0 : X.Length, 
  ref R, ref RSize, ref S, ref SSize);
}

/// <summary>
/// Signs like Sign, but it first cuts the hash to Q's bit length and uses QSize both for the random
/// k and for the size of R and S. Register flow: RLInt holds k, RegL holds k^-1, SLInt holds R, and
/// RLInt finally holds S.
/// </summary>
public static bool SignEx(byte[] Hash, int HashSize, byte[] P, int PSize, byte[] Q, int QSize,
    byte[] G, int GSize, byte[] X, int XSize, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
{
	// DSA signing with K used
	bool result = false;
	TLInt K = default;
	TLInt RLInt = default;
	TLInt SLInt = default;
	TLInt HashLInt = default;
	TLInt PLInt = default;
	TLInt GLInt = default;
	TLInt QLInt = default;
	TLInt XLInt = default;
	TLInt RegL = default;
	int i = 0;

	// Check that the given data is valid.
    if ((RSize < (QSize)) || (SSize < (QSize)))
    {
        // Both sizes are reported as QSize when either is short.
        RSize = QSize;
        SSize = QSize;
        return false;
    }
	SBMath.__Global.LCreate(out RLInt);
	SBMath.__Global.LCreate(out K);
	SBMath.__Global.LCreate(out HashLInt);
	SBMath.__Global.LCreate(out PLInt);
	SBMath.__Global.LCreate(out QLInt);
	SBMath.__Global.LCreate(out SLInt);
	SBMath.__Global.LCreate(out XLInt);
	SBMath.__Global.LCreate(out RegL);
	SBMath.__Global.LCreate(out GLInt);

	SBUtils.__Global.PointerToLInt(ref PLInt, P, PSize);
	SBUtils.__Global.PointerToLInt(ref GLInt, G, GSize);
	SBUtils.__Global.PointerToLInt(ref QLInt, Q, QSize);
	SBUtils.__Global.PointerToLInt(ref XLInt, X, XSize);
	SBUtils.__Global.PointerToLInt(ref HashLInt, Hash, HashSize);
    // The same hash truncation as in ValidateSignature; example: a 512-bit hash with a 256-bit Q
    // is shifted right by 256.
    i = (int)(SBMath.__Global.LBitCount(HashLInt)-SBMath.__Global.LBitCount(QLInt));
    if (i > 0)
    {
        SBMath.__Global.LShrNum(HashLInt, ref K, (uint)i);
        SBMath.__Global.LCopy(ref HashLInt, K);
    }

    SBMath.__Global.LCopy(ref RegL, QLInt);
    SBMath.__Global.LDec(ref RegL);
    // k comes from QSize + 8 random bytes, reduced mod Q - 1 and incremented, giving 1..Q-1 in
    // RLInt.
    SBUtils.__Global.SBRndGenerateLInt(K, (QSize+8));
    SBMath.__Global.LMod(K, RegL, ref RLInt);
    SBMath.__Global.LInc(ref RLInt);

    // Compute the inverse of k modulo Q
    SBMath.__Global.LGCD(RLInt, QLInt, ref K, ref RegL);
    SBMath.__Global.LMModPower(GLInt, RLInt, PLInt, ref K, null, null, false);
    // SLInt = R.
    SBMath.__Global.LMod(K, QLInt, ref SLInt);

    // Generate DSA signature
    SBMath.__Global.LMult(XLInt, SLInt, ref K);
    // RLInt = X*R + Hash, which is then multiplied by k^-1 and reduced mod Q to give S.
    SBMath.__Global.LAdd(K, HashLInt, ref RLInt); 
    SBMath.__Global.LMult(RLInt, RegL, ref K);        
    SBMath.__Global.LMod(K, QLInt, ref RLInt);	

    RSize = QSize;
    SSize = QSize;

	// R is written from SLInt and S from RLInt.
	SBUtils.__Global.LIntToPointer(SLInt, ref R, ref RSize);
	SBUtils.__Global.LIntToPointer(RLInt, ref S, ref SSize);
    
	result = true;
	SBMath.__Global.LDestroy(ref K);
	SBMath.__Global.LDestroy(ref RLInt);
	SBMath.__Global.LDestroy(ref SLInt);
	SBMath.__Global.LDestroy(ref PLInt);
	SBMath.__Global.LDestroy(ref QLInt);
	SBMath.__Global.LDestroy(ref HashLInt);
	SBMath.__Global.LDestroy(ref GLInt);
	SBMath.__Global.LDestroy(ref XLInt);
	SBMath.__Global.LDestroy(ref RegL);
	return result;
}

/// <summary>
/// Tries the classic six-INTEGER layout and falls back to the JKS layout only when the first
/// decoder throws. If both throw, the result is false and every size is zero. A false result
/// without an exception, such as a short buffer, comes back with the required sizes and no
/// fallback.
/// </summary>
public static bool DecodePrivateKey(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, 
  ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
{
	bool result = false;
	try
	{
	result = DecodePrivateKeyClassic(Buffer, P, ref PSize, ref Q, ref QSize,
	  ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize);
	}
	catch
	{
		try
		{
		result = DecodePrivateKeyJKS(Buffer, P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y,
	  ref YSize, ref X, ref XSize);
		}
		catch
		{
		result = false;
		PSize = 0;
		QSize = 0;
		GSize = 0;
		YSize = 0;
		XSize = 0;
		}
	}
	return result;
}

/// <summary>
/// Writes SEQUENCE { INTEGER 0, P, Q, G, Y, X }, using asymWriteInteger for each key value, and
/// returns what SaveToBuffer reports.
/// </summary>
public static bool EncodePrivateKey(byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] X, ref byte[] OutBuffer, ref int OutSize)
{
	var SequenceTag = new SBASN1Tree.TElASN1ConstrainedTag();
	SequenceTag.TagId = 48;
	SBASN1Tree.TElASN1SimpleTag FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	FieldTag.TagId = 2;
	byte[] Version = new byte[1];
	Version[0] = 0;
	FieldTag.Content = Version;
	FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	SBASN1Tree.__Global.asymWriteInteger(FieldTag, P);
	FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	SBASN1Tree.__Global.asymWriteInteger(FieldTag, Q);
	FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	SBASN1Tree.__Global.asymWriteInteger(FieldTag, G);
	FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	SBASN1Tree.__Global.asymWriteInteger(FieldTag, Y);
	FieldTag = SequenceTag.GetField(SequenceTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
	SBASN1Tree.__Global.asymWriteInteger(FieldTag, X);
	return SequenceTag.SaveToBuffer(ref OutBuffer, ref OutSize);
}

public static bool DecodeSignature(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
{
	// Delegates the parsing of the signature blob into R and S to SBUtils.
	return SBUtils.__Global.DecodeDSASignature(Blob, ref R, ref RSize, ref S, ref SSize);
}

public static bool EncodeSignature(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
{
	// Delegates the encoding of R and S into one blob to SBUtils.
	return SBUtils.__Global.EncodeDSASignature(R, S, ref Blob, ref BlobSize);
}

/// <summary>
/// Runs the checks in turn and returns false at the first that fails: Q's bit count a multiple of
/// 8, P at least 512 bits and a multiple of 64, P mod Q equal to 1, G &lt; P, Y &lt; P and, for a
/// secret key, X &lt; Q. StrictMode adds primality of P and Q, G^Q mod P = 1 and, for a secret key,
/// G^X mod P = Y. The finally releases every register on each return.
/// </summary>
public static bool IsValidKey(byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] X, bool Secret, 
  bool StrictMode = false)
{
	bool result = false;
	TLInt PLInt = default;
	TLInt QLInt = default;
	TLInt GLInt = default;
	TLInt YLInt = default;
	TLInt XLInt = default;
	TLInt RegL = default;
	uint i = 0;
	
	SBMath.__Global.LCreate(out PLInt);
	SBMath.__Global.LCreate(out QLInt);
	SBMath.__Global.LCreate(out GLInt);
	SBMath.__Global.LCreate(out YLInt);
	SBMath.__Global.LCreate(out XLInt);
	SBMath.__Global.LCreate(out RegL);
	try
	{
	SBUtils.__Global.PointerToLInt(ref PLInt, P);
	SBUtils.__Global.PointerToLInt(ref QLInt, Q);
	if (StrictMode)
    	if (!(SBMath.__Global.LIsPrime(PLInt, null, null, false)) ||	!(SBMath.__Global.LIsPrime(QLInt, null, null, false)))
			return result;

	if ((SBMath.__Global.LBitCount(QLInt) & 7) != 0)
		return result;
		
	i = SBMath.__Global.LBitCount(PLInt);
	// Example: 1024 bits passes, 1000 bits fails because 1000 & 63 = 40, and any size below 512
	// fails.
	if ((i >= 512) ? ((i & 63) != 0) : true)
		return result;
		
	SBMath.__Global.LMod(PLInt, QLInt, ref RegL);
	// The remainder must be a single digit equal to 1.
	if (!(RegL.Length == 1) || !(RegL.Digits[0] == 1))
		return result;

	SBUtils.__Global.PointerToLInt(ref GLInt, G);
	if (!(SBMath.__Global.LGreater(PLInt, GLInt)))
		return result;

	if (StrictMode)
	{
		SBMath.__Global.LModPower(GLInt, QLInt, PLInt, ref RegL);
		// G^Q mod P must be exactly 1.
		if ((RegL.Length > 1) || !(RegL.Digits[0] == 1))
			return result;
	}

	SBUtils.__Global.PointerToLInt(ref YLInt, Y);
	if (!(SBMath.__Global.LGreater(PLInt, YLInt)))
		return result;

	if (Secret)
	{
		SBUtils.__Global.PointerToLInt(ref XLInt, X);
		if (!(SBMath.__Global.LGreater(QLInt, XLInt)))
			return result;
			
		if (StrictMode)
		{
			// The private X must reproduce the given public Y.
			SBMath.__Global.LModPower(GLInt, XLInt, PLInt, ref RegL);
			if (!(SBMath.__Global.LEqual(RegL, YLInt)))
				return result;
		}	
	}
	result = true;
	}
	finally
	{
		SBMath.__Global.LDestroy(ref PLInt);
		SBMath.__Global.LDestroy(ref QLInt);
		SBMath.__Global.LDestroy(ref GLInt);
		SBMath.__Global.LDestroy(ref YLInt);
		SBMath.__Global.LDestroy(ref XLInt);
		SBMath.__Global.LDestroy(ref RegL);
	}
	return result;
}

/// <summary>
/// Accepts only an outer SEQUENCE of exactly six primitive INTEGERs whose first is a one-byte zero
/// version; any other structure throws an error with an empty message, which lets DecodePrivateKey
/// fall back. Sizes are always updated to each content length less a leading zero byte, while the
/// output arrays are filled only when every size check passed.
/// </summary>
internal static bool DecodePrivateKeyClassic(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, 
  ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
{    
	bool result = false;
    SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
    if (!(Tag.LoadFromBuffer(Buffer)))
    	throw new SBUtils.ESecureBlackboxError("");
        
    if ((Tag.Count < 1) || (Tag.GetField(0).TagId != 48) || !(Tag.GetField(0).IsConstrained))
        throw new SBUtils.ESecureBlackboxError("");
       
	SBASN1Tree.TElASN1ConstrainedTag InnerTag = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
    
    if (InnerTag.Count != 6)
        throw new SBUtils.ESecureBlackboxError("");
        
	int i = 0;
	int Upper = 5;
	// Checks all six fields, i = 0..5.
	i = 0;
	if (i <= Upper)
	{
		Upper++;
		do
		{
      if ((InnerTag.GetField(i).TagId != 2) || InnerTag.GetField(i).IsConstrained)
          throw new SBUtils.ESecureBlackboxError("");
          
		i++;
		} while (!(i == Upper));
    }

    byte[] RegStr = (InnerTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;

    if ((((RegStr == null) ? 0 : RegStr.Length) != 1) || (RegStr[0] != 0))
        throw new SBUtils.ESecureBlackboxError("");

    // Each size check allows one byte less than the content length; example: a 129-byte P content
    // passes with PSize = 128.
    if ((PSize < ((InnerTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content).Length - 1) || 
      (QSize < ((InnerTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content).Length - 1) || 
      (GSize < ((InnerTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content).Length - 1) || 
      (YSize < ((InnerTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content).Length - 1) || 
      (XSize < ((InnerTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content).Length - 1))
    {
        result = false;
    }
    else
    {
        result = true;
    }
    
    PSize = ((InnerTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content).Length;
    QSize = ((InnerTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content).Length;
    GSize = ((InnerTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content).Length;
    YSize = ((InnerTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content).Length;
    XSize = ((InnerTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content).Length;
    
    int PStart = 0;
    // A leading zero byte is skipped and the size reduced by one.
    if (((InnerTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content)[0] == 0)
    {
        PStart = 1; 
        PSize = PSize - 1;
    }
    else
    {
        PStart = 0;
    }

    int QStart = 0;
    if (((InnerTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content)[0] == 0)
    {
        QStart = 1; 
        QSize = QSize - 1;
    }
    else
    {
        QStart = 0;
    }

    int GStart = 0;
    if (((InnerTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content)[0] == 0)
    {
        GStart = 1; 
        GSize = GSize - 1;
    }
    else
    {
        GStart = 0;
    }

    int YStart = 0;
    if (((InnerTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content)[0] == 0)
    {
        YStart = 1; 
        YSize = YSize - 1;
    }
    else
    {
        YStart = 0;
    }

    int XStart = 0;
    if (((InnerTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content)[0] == 0)
    {
        XStart = 1; 
        XSize = XSize - 1;
    }
    else
    {
        XStart = 0;
    }


	// Copies only when every buffer was large enough; otherwise only the sizes are reported.
	if (result)
	{
        SBUtils.__Global.Move((InnerTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, PStart, P, 0, PSize);
        SBUtils.__Global.Move((InnerTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content, QStart, Q, 0, QSize);
        SBUtils.__Global.Move((InnerTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content, GStart, G, 0, GSize);
        SBUtils.__Global.Move((InnerTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content, YStart, Y, 0, YSize);
        SBUtils.__Global.Move((InnerTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content, XStart, X, 0, XSize);
	}
    return result;
}

/// <summary>
/// Accepts SEQUENCE { INTEGER, SEQUENCE { OID, SEQUENCE { P, Q, G } }, OCTET STRING }, where the
/// OID must match SB_OID_DSA and the OCTET STRING wraps a single DER INTEGER holding X. This layout
/// carries no Y, so Y is computed as G^X mod P. Structural mismatches throw.
/// </summary>
internal static bool DecodePrivateKeyJKS(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize,
  ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
{
	bool result = false;
    byte[] YTmp = null;
    var Tag = new SBASN1Tree.TElASN1ConstrainedTag();

    if (!(Tag.LoadFromBuffer(Buffer)))
    {
    	throw new SBUtils.ESecureBlackboxError("");
    }
        
    if ((Tag.Count < 1) || (Tag.GetField(0).TagId != 48) || !Tag.GetField(0).IsConstrained)
    {
	    throw new SBUtils.ESecureBlackboxError("");
    }
       
	SBASN1Tree.TElASN1ConstrainedTag InnerTag = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
    
    if ((InnerTag.Count != 3) || !InnerTag.GetField(0).CheckType(2, false) || 
      !InnerTag.GetField(1).CheckType(48, true) || !InnerTag.GetField(2).CheckType(4, false))
    {
		throw new SBUtils.ESecureBlackboxError("");
    }
      
    var CryptoParams = InnerTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
    
    if ((CryptoParams.Count != 2) || !CryptoParams.GetField(0).CheckType(6, false) || 
      !CryptoParams.GetField(1).CheckType(48, true))
    {
		throw new SBUtils.ESecureBlackboxError("");
    }
		
	if (!SBUtils.__Global.CompareContent((CryptoParams.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_DSA))
	{
		throw new SBUtils.ESecureBlackboxError("");
	}

	CryptoParams = (CryptoParams.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
	if ((CryptoParams.Count != 3) || !CryptoParams.GetField(0).CheckType(2, false) || 
		!CryptoParams.GetField(1).CheckType(2, false) || 
		!CryptoParams.GetField(2).CheckType(2, false))
	{
	    throw new SBUtils.ESecureBlackboxError("");
	}
		
	// The parameter sequence is in the order P, Q, G, so fields 0, 1 and 2 go to PArr, QArr and
	// GArr.
	byte[] QArr = (CryptoParams.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
	byte[] GArr = (CryptoParams.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
	byte[] PArr = (CryptoParams.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
	byte[] XArr = (InnerTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;

	var StrTag = new SBASN1Tree.TElASN1ConstrainedTag();
	try
	{
	    // The OCTET STRING content is parsed as its own ASN.1 buffer, which must hold exactly one
	    // INTEGER; that INTEGER's content replaces XArr.
	    if (!(StrTag.LoadFromBuffer(XArr, 0, (XArr == null) ? 0 : XArr.Length)) || 
	    	(StrTag.Count != 1) || !StrTag.GetField(0).CheckType(2, false))
	    	throw new SBUtils.ESecureBlackboxError("");
	        
	    XArr = (StrTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
	}
	finally
	{
		// FreeAndNil takes an object by ref, hence the temporary.
		object StrObj = StrTag;
		SBUtils.__Global.FreeAndNil(ref StrObj);
		StrTag = StrObj as SBASN1Tree.TElASN1ConstrainedTag;
	}

	// Y's room is judged by P's length because Y is reduced mod P; here the full content lengths,
	// leading zeros included, are required.
	if ((PSize < ((PArr == null) ? 0 : PArr.Length)) || (QSize < ((QArr == null) ? 0 : QArr.Length)) ||
      (GSize < ((GArr == null) ? 0 : GArr.Length)) || 
      (YSize < ((PArr == null) ? 0 : PArr.Length)) ||
      (XSize < ((XArr == null) ? 0 : XArr.Length)))
    {
        result = false;
    }
    else
    {
        result = true;
    }
    
    PSize = (PArr == null) ? 0 : PArr.Length;
    QSize = (QArr == null) ? 0 : QArr.Length;
    GSize = (GArr == null) ? 0 : GArr.Length;
    YSize = (PArr == null) ? 0 : PArr.Length;
    XSize = (XArr == null) ? 0 : XArr.Length;
	if (result)
	{
	    TLInt LG = default;
	    TLInt LP = default;
	    TLInt LY = default;
	    TLInt LX = default;
		SBMath.__Global.LCreate(out LG);
		SBMath.__Global.LCreate(out LX);
		SBMath.__Global.LCreate(out LP);
		SBMath.__Global.LCreate(out LY);

		try
		{
	        SBUtils.__Global.PointerToLInt(ref LG, GArr, 0, GSize);
	        SBUtils.__Global.PointerToLInt(ref LX, XArr, 0, XSize);
	        SBUtils.__Global.PointerToLInt(ref LP, PArr, 0, PSize);
	        // Calculate Y
	        SBMath.__Global.LMModPower(LG, LX, LP, ref LY, null, null, false);
	        // YTmp gets four bytes per digit and is then trimmed to the YSize left after
	        // LIntToPointer.
	        YSize = LY.Length * 4;
	        SBUtils.__Global.SetLength(ref YTmp, YSize);
	        SBUtils.__Global.LIntToPointer(LY, ref YTmp, 0, ref YSize);
	        SBUtils.__Global.SetLength(ref YTmp, YSize);
		}
		finally
		{
			SBMath.__Global.LDestroy(ref LG);
			SBMath.__Global.LDestroy(ref LX);
			SBMath.__Global.LDestroy(ref LP);
			SBMath.__Global.LDestroy(ref LY);
		}

		int PStart = 0;
        // As in the classic decoder, a leading zero byte is skipped and the size reduced by one.
        if ((PArr)[0] == 0)
        {
            PStart = 1; 
            PSize = PSize - 1;
        }
        else
        {
            PStart = 0;
        }

        int QStart = 0;
        if ((QArr)[0] == 0)
        {
            QStart = 1; 
            QSize = QSize - 1;
        }
        else
        {
            QStart = 0;
        }

        int GStart = 0;
        if ((GArr)[0] == 0)
        {
            GStart = 1; 
            GSize = GSize - 1;
        }
        else
        {
            GStart = 0;
        }

        int YStart = 0;
        if ((YTmp)[0] == 0)
        {
            YStart = 1; 
            YSize = YSize - 1;
        }
        else
        {
            YStart = 0;
        }

        int XStart = 0;
        if ((XArr)[0] == 0)
        {
            XStart = 1; 
            XSize = XSize - 1;
        }
        else
        {
            XStart = 0;
        }

        // Each value is copied from past its skipped zero byte into the caller's array.
        SBUtils.__Global.Move(PArr, PStart, P, 0, PSize);
        SBUtils.__Global.Move(QArr, QStart, Q, 0, QSize);
        SBUtils.__Global.Move(GArr, GStart, G, 0, GSize);
        SBUtils.__Global.Move(YTmp, YStart, Y, 0, YSize);
        SBUtils.__Global.Move(XArr, XStart, X, 0, XSize);
	}
    return result;
}
}
}
