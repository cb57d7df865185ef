/*
 * Implements RSA over byte arrays: PKCS #1 v1.5 sign, verify, encrypt and decrypt, OAEP, PSS, key
 * generation, and DER encoding of keys. Each operation loads byte buffers into SBMath.TLInt
 * values, runs a modular power and writes the result back, creating and destroying every TLInt
 * itself. Private keys travel as a DER SEQUENCE of nine INTEGERs (version, n, e, d, p, q, two CRT
 * exponents, coefficient), written by Generate and EncodePrivateKey and read by DecodePrivateKey
 * and the CRT paths. When an output buffer is too small, most methods store the needed size and
 * return false, so callers size a buffer and call again.
 */
namespace SBRSA {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Holds only static members; the one stored value is the ZeroVersion constant, used as the
	/// version INTEGER of generated private key blobs.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global {
		/// <summary>
/// Verifies RSA signature.
/// </summary>
/// <param name="Hash">Data hash to compare with.</param>
/// <param name="PublicModulus">The RSA public modulus.</param>
/// <param name="PublicExponent">The RSA public exponent.</param>
/// <param name="Signature">Signature to verify.</param>
/// <returns>True if signature is verified successfully, false otherwise.</returns>
public static bool ValidateSignature(byte[] Hash, byte[] PublicModulus, byte[] PublicExponent, byte[] Signature) {
		// Recovers the encoded block as Signature raised to PublicExponent modulo PublicModulus,
		// then parses it as a PKCS #1 v1.5 block type 1: an optional 0x00, then 0x01, at least
		// eight 0xFF bytes, a 0x00 separator and exactly Hash.Length bytes that must equal Hash.
		// Any other layout returns false.
		SBMath.TLInt M, E, N, A;
		byte[] keyData;
		int i;
		int count;
		bool result = false;
	SBMath.__Global.LCreate(out M);
	SBMath.__Global.LCreate(out E);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out A);
		SBUtils.__Global.PointerToLInt(ref M, Signature, Signature == null ? 0 : Signature.Length);
		SBUtils.__Global.PointerToLInt(ref E, PublicExponent, PublicExponent == null ? 0 : PublicExponent.Length);
		SBUtils.__Global.PointerToLInt(ref N, PublicModulus, PublicModulus == null ? 0 : PublicModulus.Length);
		SBMath.__Global.LMModPower(M, E, N, ref A, null, null, false);
		// The buffer gets four bytes per TLInt digit; LIntToPointer then rewrites count with the
		// bytes it actually produced, and SetLength below trims keyData to that.
		count = A.Length * 4; keyData = new byte[count];
		SBUtils.__Global.LIntToPointer(A, ref keyData, ref count);
		// The numbers are destroyed before parsing, so the early returns below leave nothing to
		// clean up.
		SBMath.__Global.LDestroy(ref M);
		SBMath.__Global.LDestroy(ref E);
		SBMath.__Global.LDestroy(ref N);
		SBMath.__Global.LDestroy(ref A);
		SBUtils.__Global.SetLength(ref keyData, count);
		// If the converted value has more bytes than the modulus buffer, only its trailing
		// modulus-length bytes are kept, shifted to the front. With a 128-byte modulus and count
		// 132, bytes 4..131 move to 0..127.
		if(count > (PublicModulus == null ? 0 : PublicModulus.Length))
		{
			SBUtils.__Global.Move(keyData as Array, count - (PublicModulus == null ? 0 : PublicModulus.Length), keyData as Array, 0, (PublicModulus == null ? 0 : PublicModulus.Length));
			SBUtils.__Global.SetLength(ref keyData, (PublicModulus == null ? 0 : PublicModulus.Length));
		}
		// The block may start with 0x01 or with 0x00 0x01, depending on whether a leading zero
		// byte survived the conversion. In either case i is set just past the marker.
		if((keyData[0] != 1) && !((keyData[0] == 0) && (keyData[1] == 1)))
			return result;
		if(keyData[0] == 1)
			i = 1;
		else
			i = 2;
		// Skips the 0xFF padding. Running off the end, or stopping on anything but 0x00, rejects
		// the block.
		while((i < keyData.Length) && (keyData[i] == 0xFF))
			i++;
		if((i >= keyData.Length) || (keyData[i] != 0))
			return result;
		// The padding run, which is i minus the marker length, must hold at least eight bytes, and
		// what follows the separator must be exactly as long as Hash. For a 127-byte block
		// starting with 0x01 and a 20-byte hash, 0xFF fills 1..105 and the separator is at 106, so
		// the padding is 105 bytes and 127 - 106 - 1 = 20.
		if((i - (keyData[0] == 1 ? 1 : 2) < 8) || (keyData.Length - i - 1 != (Hash == null ? 0 : Hash.Length)))
			return result;
		// Compares the trailing Hash.Length bytes of the block with Hash.
		return SBUtils.__Global.CompareMem(keyData, keyData.Length - (Hash == null ? 0 : Hash.Length), Hash, 0);
}

		/// <summary>
/// Extracts signed data from RSA signature.
/// </summary>
/// <param name="PublicModulus">The RSA public modulus.</param>
/// <param name="PublicExponent">The RSA public exponent.</param>
/// <param name="Signature">Signature to decipher.</param>
/// <returns>Array of bytes that contain deciphered signature data.</returns>
public static byte[] ExtractSignedData(byte[] PublicModulus, byte[] PublicExponent, byte[] Signature) {
		// Decodes the signature the same way ValidateSignature does, but returns every byte after
		// the 0x00 separator instead of comparing with a hash. Only the marker and the separator
		// are checked here, not the padding length or the length of what follows.
		SBMath.TLInt M, E, N, A;
		byte[] keyData;
		int i;
		int count;
		// On any decoding failure the method returns this empty array rather than null.
		byte[] result = SBUtils.__Global.EmptyArray();
	SBMath.__Global.LCreate(out M);
	SBMath.__Global.LCreate(out E);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out A);
		SBUtils.__Global.PointerToLInt(ref M, Signature, Signature == null ? 0 : Signature.Length);
		SBUtils.__Global.PointerToLInt(ref E, PublicExponent, PublicExponent == null ? 0 : PublicExponent.Length);
		SBUtils.__Global.PointerToLInt(ref N, PublicModulus, PublicModulus == null ? 0 : PublicModulus.Length);
		SBMath.__Global.LMModPower(M, E, N, ref A, null, null, false);
		count = A.Length * 4; keyData = new byte[count];
		SBUtils.__Global.LIntToPointer(A, ref keyData, ref count);
		SBMath.__Global.LDestroy(ref M);
		SBMath.__Global.LDestroy(ref E);
		SBMath.__Global.LDestroy(ref N);
		SBMath.__Global.LDestroy(ref A);
		SBUtils.__Global.SetLength(ref keyData, count);
		if(count > (PublicModulus == null ? 0 : PublicModulus.Length))
		{
			SBUtils.__Global.Move(keyData as Array, count - (PublicModulus == null ? 0 : PublicModulus.Length), keyData as Array, 0, (PublicModulus == null ? 0 : PublicModulus.Length));
			SBUtils.__Global.SetLength(ref keyData, (PublicModulus == null ? 0 : PublicModulus.Length));
		}
		// Accepts 0x01 or 0x00 0x01 as the start, then skips 0xFF bytes up to the separator.
		if((keyData[0] != 1) && !((keyData[0] == 0) && (keyData[1] == 1)))
			return result;
		if(keyData[0] == 1)
			i = 1;
		else
			i = 2;
		while((i < keyData.Length) && (keyData[i] == 0xFF))
			i++;
		if((i >= keyData.Length) || (keyData[i] != 0))
			return result;
		// The result is a fresh copy of the bytes from i + 1 to the end. For a 127-byte block with
		// the separator at 106 it holds 20 bytes.
		result = SBUtils.__Global.CloneBuffer(keyData, i + 1, keyData.Length - i - 1);
		return result;
}

		/// <summary>
/// Generates RSA private and public keys.
/// </summary>
/// <param name="Bits">The key bit length.</param>
/// <param name="PublicModulus">The generated RSA public modulus.</param>
/// <param name="PublicModulusSize">Size of public modulus array.</param>
/// <param name="PublicExponent">The generated RSA public exponent.</param>
/// <param name="PublicExponentSize">Size of public exponent array.</param>
/// <param name="PrivateExponent">The generated RSA private exponent.</param>
/// <param name="PrivateExponentSize">Size of private exponent array.</param>
/// <returns>True if keys are generated successfully, false otherwise.</returns>
public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize) {
				// Generates two primes, takes their product as the modulus, fixes the public
				// exponent and takes the private exponent from LGCD, writing all three into caller
				// buffers. The size check runs first: with Bits 1024, nBytes is 128, so the
				// modulus and private exponent buffers need 128 bytes and the public exponent
				// buffer 4. If any buffer is short, all three sizes are set to nBytes and false is
				// returned before any number is created.
				SBMath.TLInt P, Q, N, Z, FE4, AccuM;
	int nBytes = (Bits >> 3);
	if ((PublicModulusSize < nBytes) || (PrivateExponentSize < nBytes) || (PublicExponentSize < 4))
	{
		PublicModulusSize = nBytes;
		PrivateExponentSize = nBytes;
		PublicExponentSize = nBytes;
		return false;
	}
	SBMath.__Global.LCreate(out P);
	SBMath.__Global.LCreate(out Q);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out Z);
	SBMath.__Global.LCreate(out FE4);
	SBMath.__Global.LCreate(out AccuM);
		// LGenPrime receives Bits >> 6 as its size argument for each of the two primes, which is
		// 16 for 1024 bits.
		SBMath.__Global.LGenPrime(P, Bits >> 6, true, null, null, false);
		SBMath.__Global.LGenPrime(Q, Bits >> 6, true, null, null, false);
		SBMath.__Global.LMult(P, Q, ref N);
		// Z has only been created by LCreate at this point. FE4 and AccuM take P and Q minus that
		// value, and their product then replaces Z as the second operand passed to LGCD.
		SBMath.__Global.LSub(P, Z, ref FE4);
		SBMath.__Global.LSub(Q, Z, ref AccuM);
		SBMath.__Global.LMult(FE4, AccuM, ref Z);
		// FE4 is reused for the public exponent, which LInit parses from the hex string 00010001.
		SBMath.__Global.LInit(ref FE4, "00010001");
		// LGCD is called with the public exponent and Z. P, no longer needed, receives the third
		// output, and the fourth output, AccuM, is written out as the private exponent.
		SBMath.__Global.LGCD(FE4, Z, ref P, ref AccuM);

	// LIntToPointer writes each value into the caller's array and updates the matching size to the
	// number of bytes written.
	SBUtils.__Global.LIntToPointer(N, ref PublicModulus, ref PublicModulusSize);
	SBUtils.__Global.LIntToPointer(FE4, ref PublicExponent, ref PublicExponentSize);
	SBUtils.__Global.LIntToPointer(AccuM, ref PrivateExponent, ref PrivateExponentSize);
	SBMath.__Global.LDestroy(ref P);
	SBMath.__Global.LDestroy(ref Q);
	SBMath.__Global.LDestroy(ref N);
	SBMath.__Global.LDestroy(ref Z);
	SBMath.__Global.LDestroy(ref FE4);
	SBMath.__Global.LDestroy(ref AccuM);
	return true;
}

		/// <summary>
/// Generates RSA private and public keys.
/// </summary>
/// <param name="Bits">The key bit length.</param>
/// <param name="PublicModulus">The generated RSA public modulus.</param>
/// <param name="PublicModulusSize">Size of public modulus array.</param>
/// <param name="PublicExponent">The generated RSA public exponent.</param>
/// <param name="PublicExponentSize">Size of public exponent array.</param>
/// <param name="PrivateExponent">The generated RSA private exponent.</param>
/// <param name="PrivateExponentSize">Size of private exponent array.</param>
/// <param name="PrivateKeyBlob">The generated RSA private key blob.</param>
/// <param name="PrivateKeyBlobSize">Size of private key blob array.</param>
/// <param name="ProgressFunc">The key generation progress function.</param>
/// <param name="Data">Additional data to be passed to progress function.</param>
/// <returns>True if keys are generated successfully, false otherwise.</returns>
public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize, ref byte[] PrivateKeyBlob, ref int PrivateKeyBlobSize, SBMath.TSBMathProgressFunc ProgressFunc = null, object Data = null) {
				// Builds the same key as the shorter overload and also returns a DER private key
				// blob. The blob is a SEQUENCE of nine INTEGERs: version 0, modulus, public
				// exponent, private exponent, P, Q, the private exponent mod PS1, the same mod
				// QS1, and LGCD's output for Q and P. ProgressFunc and Data are handed to both
				// prime generations.
				SBMath.TLInt P, Q, N, DOUBLEONE, PS1, QS1, FIPrime, E, M;
	int PKLen;
	int SSize;
	byte[] __BufferData;
	SBASN1Tree.TElASN1ConstrainedTag Asn1PrivKey;
	SBASN1Tree.TElASN1SimpleTag Field;
	bool result = false;
	PKLen = (Bits >> 3);
	// Blob capacity is estimated as PKLen * 4 + (PKLen / 2 + 1) + 5 + 64 bytes. With Bits 1024,
	// PKLen is 128 and the blob buffer must hold 512 + 65 + 5 + 64 = 646 bytes. A short buffer
	// reports these sizes, with the public exponent size also set to PKLen, and returns false.
	if ((PublicModulusSize < PKLen) || (PrivateExponentSize < PKLen) || (PublicExponentSize < 4) || (PrivateKeyBlobSize < PKLen * 4 + ((PKLen >> 1) + 1) + 5 + 64))
	{
		PublicModulusSize = PKLen;
		PrivateExponentSize = PKLen;
		PublicExponentSize = PKLen;
		PrivateKeyBlobSize = PKLen * 4 + ((PKLen >> 1) + 1) + 5 + 64;
		return false;
	}
	SBMath.__Global.LCreate(out P);
	SBMath.__Global.LCreate(out Q);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out DOUBLEONE);
	SBMath.__Global.LCreate(out PS1);
	SBMath.__Global.LCreate(out QS1);
	SBMath.__Global.LCreate(out FIPrime);
	SBMath.__Global.LCreate(out E);
	SBMath.__Global.LCreate(out M);
	try
	{
		// Any exception during prime generation turns into a false result. The outer finally still
		// destroys all nine numbers.
		try
		{
			SBMath.__Global.LGenPrime(P, Bits >> 6, true, ProgressFunc, Data, true);
				SBMath.__Global.LGenPrime(Q, Bits >> 6, true, ProgressFunc, Data, true);
		}
		catch
		{
					result = false;
			return result;
		}
		SBMath.__Global.LMult(P, Q, ref N);
		// PS1 and QS1 are P and Q minus DOUBLEONE as LCreate left it. They are kept because the
		// CRT exponents below reduce the private exponent by them. Their product then overwrites
		// DOUBLEONE for LGCD.
		SBMath.__Global.LSub(P, DOUBLEONE, ref PS1);
		SBMath.__Global.LSub(Q, DOUBLEONE, ref QS1);
		SBMath.__Global.LMult(PS1, QS1, ref DOUBLEONE);
		SBMath.__Global.LInit(ref M, "00010001");
		// M gets the public exponent. LGCD of M and DOUBLEONE puts the private exponent into E,
		// while FIPrime takes the third output, which is not stored.
		SBMath.__Global.LGCD(M, DOUBLEONE, ref FIPrime, ref E);

		SBUtils.__Global.LIntToPointer(N, ref PublicModulus, ref PublicModulusSize);
		SBUtils.__Global.LIntToPointer(M, ref PublicExponent, ref PublicExponentSize);
		SBUtils.__Global.LIntToPointer(E, ref PrivateExponent, ref PrivateExponentSize);
		// the values are written from the start of each buffer: the buffers keep just their bytes
		SBUtils.__Global.SetLength(ref PublicModulus, PublicModulusSize);
		SBUtils.__Global.SetLength(ref PublicExponent, PublicExponentSize);
		SBUtils.__Global.SetLength(ref PrivateExponent, PrivateExponentSize);
		// The blob is assembled field by field. Each AddField(false) adds a primitive tag, and
		// TagId 2 marks it as a DER INTEGER inside the 0x30 SEQUENCE.
		Asn1PrivKey = new SBASN1Tree.TElASN1ConstrainedTag();
		Asn1PrivKey.TagId = (byte)(0x30);
				Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				// The version INTEGER uses the static ZeroVersion array rather than a new one.
				Field.Content = ZeroVersion;
				Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
		// A DER INTEGER with its top bit set would read as negative, so a zero byte is put in
		// front. The new array's first byte is already zero and the value is copied from index 1;
		// a modulus starting 0xC3 is stored as 0x00 0xC3 and so on. Either way the field holds a
		// copy, not the caller's array.
		if (PublicModulus[0] >= 0x80)
		{
			byte[] blah = new byte[PublicModulus == null ? 0 : PublicModulus.Length + 1];
			SBUtils.__Global.Move(PublicModulus as Array, 0, blah as Array, 1, PublicModulus == null ? 0 : PublicModulus.Length);
			Field.Content = blah;
		} else {
			byte[] blah = new byte[PublicModulus == null ? 0 : PublicModulus.Length];
			SBUtils.__Global.Move(PublicModulus as Array, 0, blah as Array, 0, PublicModulus == null ? 0 : PublicModulus.Length);
			Field.Content = blah;
		}
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
		// The public exponent gets the same sign-byte handling as the modulus.
		if (PublicExponent[0] >= 0x80)
		{
			byte[] blah = new byte[PublicExponent == null ? 0 : PublicExponent.Length + 1];
			SBUtils.__Global.Move(PublicExponent as Array, 0, blah as Array, 1, PublicExponent == null ? 0 : PublicExponent.Length);
			Field.Content = blah;
		} else {
			byte[] blah = new byte[PublicExponent == null ? 0 : PublicExponent.Length];
			SBUtils.__Global.Move(PublicExponent as Array, 0, blah as Array, 0, PublicExponent == null ? 0 : PublicExponent.Length);
			Field.Content = blah;
		}
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
		if (PrivateExponent[0] >= 0x80)
		{
			byte[] blah = new byte[PrivateExponent == null ? 0 : PrivateExponent.Length + 1];
			SBUtils.__Global.Move(PrivateExponent as Array, 0, blah as Array, 1, PrivateExponent == null ? 0 : PrivateExponent.Length);
			Field.Content = blah;
		} else {
			byte[] blah = new byte[PrivateExponent == null ? 0 : PrivateExponent.Length];
			SBUtils.__Global.Move(PrivateExponent as Array, 0, blah as Array, 0, PrivateExponent == null ? 0 : PrivateExponent.Length);
			Field.Content = blah;
		}
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				// P is converted into a scratch buffer of four bytes per digit and trimmed to the
				// byte count LIntToPointer reports. When its top bit is set, the buffer is grown
				// by one, shifted right and given a zero first byte.
				SSize = P.Length * 4; __BufferData = new byte[SSize];
				SBUtils.__Global.LIntToPointer(P, ref __BufferData, ref SSize); SBUtils.__Global.SetLength(ref __BufferData, SSize);
				if (__BufferData[0] >= 0x80)
				{
					SBUtils.__Global.SetLength(ref __BufferData, __BufferData.Length + 1);
					SBUtils.__Global.Move(__BufferData as Array, 0, __BufferData as Array, 1, __BufferData.Length - 1);
					__BufferData[0] = 0;
				}
				Field.Content = __BufferData;
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				SSize = Q.Length * 4; __BufferData = new byte[SSize];
				SBUtils.__Global.LIntToPointer(Q, ref __BufferData, ref SSize); SBUtils.__Global.SetLength(ref __BufferData, SSize);
				if (__BufferData[0] >= 0x80)
				{
					SBUtils.__Global.SetLength(ref __BufferData, __BufferData.Length + 1);
					SBUtils.__Global.Move(__BufferData as Array, 0, __BufferData as Array, 1, __BufferData.Length - 1);
					__BufferData[0] = 0;
				}
				Field.Content = __BufferData;
		// M, whose public exponent bytes are already saved, is reused to hold E reduced modulo
		// PS1, the first CRT exponent. The next field reduces E modulo QS1.
		SBMath.__Global.LMod(E, PS1, ref M);
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				SSize = M.Length * 4; __BufferData = new byte[SSize];
				SBUtils.__Global.LIntToPointer(M, ref __BufferData, ref SSize); SBUtils.__Global.SetLength(ref __BufferData, SSize);
				if (__BufferData[0] >= 0x80)
				{
					SBUtils.__Global.SetLength(ref __BufferData, __BufferData.Length + 1);
					SBUtils.__Global.Move(__BufferData as Array, 0, __BufferData as Array, 1, __BufferData.Length - 1);
					__BufferData[0] = 0;
				}
				Field.Content = __BufferData;
		SBMath.__Global.LMod(E, QS1, ref M);
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				SSize = M.Length * 4; __BufferData = new byte[SSize];
				SBUtils.__Global.LIntToPointer(M, ref __BufferData, ref SSize); SBUtils.__Global.SetLength(ref __BufferData, SSize);
				if (__BufferData[0] >= 0x80)
				{
					SBUtils.__Global.SetLength(ref __BufferData, __BufferData.Length + 1);
					SBUtils.__Global.Move(__BufferData as Array, 0, __BufferData as Array, 1, __BufferData.Length - 1);
					__BufferData[0] = 0;
				}
				Field.Content = __BufferData;
		// The last INTEGER is LGCD's fourth output for Q and P. FIPrime again takes the third
		// output, which is not stored.
		SBMath.__Global.LGCD(Q, P, ref FIPrime, ref M);
		Field = Asn1PrivKey.GetField(Asn1PrivKey.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Field.TagId = (byte)(2);
				SSize = M.Length * 4; __BufferData = new byte[SSize];
				SBUtils.__Global.LIntToPointer(M, ref __BufferData, ref SSize); SBUtils.__Global.SetLength(ref __BufferData, SSize);
				if (__BufferData[0] >= 0x80)
				{
					SBUtils.__Global.SetLength(ref __BufferData, __BufferData.Length + 1);
					SBUtils.__Global.Move(__BufferData as Array, 0, __BufferData as Array, 1, __BufferData.Length - 1);
					__BufferData[0] = 0;
				}
				Field.Content = __BufferData;
		// The method's result is whatever SaveToBuffer reports for writing the SEQUENCE into
		// PrivateKeyBlob within PrivateKeyBlobSize.
		result = Asn1PrivKey.SaveToBuffer(ref PrivateKeyBlob, ref PrivateKeyBlobSize);
	}
	finally
	{
		SBMath.__Global.LDestroy(ref P);
		SBMath.__Global.LDestroy(ref Q);
		SBMath.__Global.LDestroy(ref N);
		SBMath.__Global.LDestroy(ref DOUBLEONE);
		SBMath.__Global.LDestroy(ref PS1);
		SBMath.__Global.LDestroy(ref QS1);
		SBMath.__Global.LDestroy(ref FIPrime);
		SBMath.__Global.LDestroy(ref E);
		SBMath.__Global.LDestroy(ref M);
	}
	return result;
}

		/// <summary>
/// Generates RSA private and public keys.
/// </summary>
/// <param name="Bits">The key bit length.</param>
/// <param name="PublicModulus">The generated RSA public modulus.</param>
/// <param name="PublicExponent">The generated RSA public exponent.</param>
/// <param name="PrivateExponent">The generated RSA private exponent.</param>
/// <param name="P">The generated RSA prime P.</param>
/// <param name="Q">The generated RSA prime Q.</param>
/// <param name="U">The generated RSA coefficient U.</param>
/// <returns>True if keys are generated successfully, false otherwise.</returns>
public static bool Generate(int Bits, SBMath.TLInt PublicModulus, SBMath.TLInt PublicExponent, SBMath.TLInt PrivateExponent, SBMath.TLInt P, SBMath.TLInt Q, SBMath.TLInt U) {
				// Works on caller-supplied TLInt objects instead of byte buffers and fills the
				// modulus, exponents, both primes and U. It returns false only when one of the six
				// arguments is null; past that check it always returns true.
				SBMath.TLInt DOUBLEONE, PS1, QS1, FIPrime;
	bool result;
	result = ((PublicModulus != null) && (PublicExponent != null) && (PrivateExponent != null) && (P != null) && (Q != null) && (U != null));
	if (!result)
	{
		return result;
	}
	SBMath.__Global.LCreate(out DOUBLEONE);
	SBMath.__Global.LCreate(out PS1);
	SBMath.__Global.LCreate(out QS1);
	SBMath.__Global.LCreate(out FIPrime);
	try
	{
		SBMath.__Global.LGenPrime(P, Bits >> 6, true, null, null, false);
		SBMath.__Global.LGenPrime(Q, Bits >> 6, true, null, null, false);
		// The primes are ordered so that P is the smaller one, using FIPrime as the swap temporary
		// before it is reused for LGCD.
		if (SBMath.__Global.LGreater(P, Q))
		{
						SBMath.__Global.LCopy(ref FIPrime, P);
						SBMath.__Global.LCopy(ref P, Q);
						SBMath.__Global.LCopy(ref Q, FIPrime);
		}
		SBMath.__Global.LMult(P, Q, ref PublicModulus);
		// As in the other overloads, PS1 and QS1 are the primes minus a freshly created DOUBLEONE,
		// and their product then replaces DOUBLEONE.
		SBMath.__Global.LSub(P, DOUBLEONE, ref PS1);
		SBMath.__Global.LSub(Q, DOUBLEONE, ref QS1);
		SBMath.__Global.LMult(PS1, QS1, ref DOUBLEONE);
		// The public exponent is set directly as the single digit 0x00010001 with Length 1, so
		// only that digit counts from here on.
		PublicExponent.Digits[0] = 0x00010001;
		PublicExponent.Length = 1;
		SBMath.__Global.LGCD(PublicExponent, DOUBLEONE, ref FIPrime, ref PrivateExponent);
		// U is LGCD's fourth output for (P, Q), with P the smaller prime. The blob-producing
		// overload passes the primes in the order Q, P.
		SBMath.__Global.LGCD(P, Q, ref FIPrime, ref U);
	}
	finally
	{
		SBMath.__Global.LDestroy(ref DOUBLEONE);
		SBMath.__Global.LDestroy(ref PS1);
		SBMath.__Global.LDestroy(ref QS1);
		SBMath.__Global.LDestroy(ref FIPrime);
	}
	return true;
}

		/// <summary>
/// Signs hash value with RSA private key.
/// </summary>
/// <param name="Hash">The hash value to sign.</param>
/// <param name="PublicModulus">The RSA public modulus.</param>
/// <param name="PrivateExponent">The RSA private exponent.</param>
/// <param name="Signature">The output (result) buffer. Array length must be equal to or greater than modulus length.</param>
/// <param name="SignatureSize">The size of output buffer in bytes.
/// <para>If the buffer is too small, SignatureSize is set to the required length and false is returned.</para></param>
/// <returns>True if signature is generated successfully, false otherwise.</returns>
public static bool Sign(byte[] Hash, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] Signature, ref int SignatureSize) {
				// Builds a PKCS #1 v1.5 block type 1 as long as the modulus without its leading
				// zero bytes: 0x00 0x01, 0xFF padding, 0x00, then Hash. It raises the block to
				// PrivateExponent modulo PublicModulus and writes the result into Signature.
				byte[] eMessage;
				SBMath.TLInt M, P, N, R;
				int nBytes;
						int InBufferSize = (Hash == null ? 0 : Hash.Length);
						int count = (PublicModulus == null ? 0 : PublicModulus.Length);
				bool result = false;
		// The capacity check uses the full PublicModulus length, leading zeros included, and
		// reports that length as the needed size.
		if (SignatureSize < count)
		{
			SignatureSize = count;
			result = false;
			return result;
		}
		count = 0;
		// count ends as the number of leading zero bytes of the modulus, so nBytes is its
		// significant length.
		while ((PublicModulus[count] == 0) && (count < (PublicModulus == null ? 0 : PublicModulus.Length)))
			count++;
		nBytes = (PublicModulus == null ? 0 : PublicModulus.Length) - count;
		// Eleven bytes are reserved for 0x00 0x01, at least eight 0xFF bytes and the 0x00
		// separator. With nBytes 128 the hash may be at most 117 bytes; a longer one sets
		// SignatureSize to 0.
		if (InBufferSize > (nBytes - 11))
		{
			SignatureSize = 0;
			result = false;
			return result;
		}
		eMessage = new byte[nBytes];

		// The hash goes into the tail first. The padding loop below touches only indices 2 to
		// nBytes - InBufferSize - 1, so it leaves the hash intact.
		SBUtils.__Global.Move(Hash as Array, 0, eMessage as Array, nBytes - InBufferSize, InBufferSize);
		eMessage[0] = 0;
		eMessage[1] = 1;
				// The loop writes 0xFF from index count + 1 down to 2, one byte past the padding,
				// and the next statement overwrites that byte with the separator. With nBytes 128
				// and a 20-byte hash, count is 106, 0xFF fills 2..107, and index 107 then becomes
				// 0x00, leaving 105 padding bytes and the hash at 108..127. The length check keeps
				// count at least 9, so the loop always runs.
				count = nBytes - InBufferSize - 2;
				if (count >= 2)
				{
					count++;
					do
			eMessage[count] = (byte)(0xFF);
					while (--count != 1);
				}
		eMessage[nBytes - InBufferSize - 1] = 0;
	SBMath.__Global.LCreate(out M);
	SBMath.__Global.LCreate(out P);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out R);
		SBUtils.__Global.PointerToLInt(ref M, eMessage, eMessage == null ? 0 : eMessage.Length);
		SBUtils.__Global.PointerToLInt(ref N, PrivateExponent, PrivateExponent == null ? 0 : PrivateExponent.Length);
		SBUtils.__Global.PointerToLInt(ref R, PublicModulus, PublicModulus == null ? 0 : PublicModulus.Length);
		// P = M^N mod R, where N holds the private exponent and R the modulus. LIntToPointer then
		// fills Signature and sets SignatureSize.
		SBMath.__Global.LMModPower(M, N, R, ref P, null, null, false);
		SBUtils.__Global.LIntToPointer(P, ref Signature, ref SignatureSize);
		SBMath.__Global.LDestroy(ref M);
		SBMath.__Global.LDestroy(ref P);
		SBMath.__Global.LDestroy(ref N);
		SBMath.__Global.LDestroy(ref R);
	return true;
}

		/// <summary>
/// Signs hash value with RSA private key.
/// </summary>
/// <param name="Hash">The hash value to sign.</param>
/// <param name="PrivateKeyBlob">The RSA private key blob with the key to sign.</param>
/// <param name="Signature">The output (result) buffer. Array length must be equal to or greater than modulus length.</param>
/// <param name="SignatureSize">The size of output buffer in bytes.
/// <para>If the buffer is too small, SignatureSize is set to the required length and false is returned.</para></param>
/// <returns>True if signature is generated successfully, false otherwise.</returns>
public static bool Sign(byte[] Hash, byte[] PrivateKeyBlob, ref byte[] Signature, ref int SignatureSize) {
		// Signs with the CRT values from a DER private key blob instead of a bare exponent. The
		// blob must parse as one constructed tag holding nine primitive INTEGERs: field 1 is the
		// modulus, 3 the private exponent, 4 and 5 the primes, 6 and 7 the CRT exponents and 8 the
		// coefficient. Any structural mismatch returns false without touching SignatureSize.
		SBASN1Tree.TElASN1ConstrainedTag Asn1Container, Asn1ConstrTag;
		int i;
		SBMath.TLInt P, Q, N, D, Dp, Dq, Qinv, Data, temp, M1, M2, H;
		byte[] eMessage;
		int len, maxMatch, j;
		bool result = false;
	Asn1Container = new SBASN1Tree.TElASN1ConstrainedTag();
	if (!Asn1Container.LoadFromBuffer(PrivateKeyBlob))
	{
			return result;
	}
	if ((Asn1Container.GetField(0).IsConstrained == false) || (Asn1Container.Count != 1))
	{
			return result;
	}
	else
	{
			Asn1ConstrTag = Asn1Container.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (Asn1ConstrTag.Count != 9)
			{
					return result;
			}
			else
			{
				i = 8;
				for(int tmpi = 0; tmpi <= i; tmpi++)
				{
					if (Asn1ConstrTag.GetField(tmpi).IsConstrained || (Asn1ConstrTag.GetField(tmpi).TagId != 2))
					{
							return result;
					}
				}
			}
	}
	// Sizes are measured on the modulus content as stored in the blob, which may carry a leading
	// zero byte added for DER.
	if (SignatureSize < ((Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length))
	{
		SignatureSize = (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		result = false;
		return result;
	}
	// The same eleven-byte reserve applies as in the other Sign overload; an oversized hash sets
	// SignatureSize to 0.
	if ((Hash == null ? 0 : Hash.Length) > ((Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length) - 11)
	{
		SignatureSize = 0;
		result = false;
		return result;
	}
	else
	{
		SBMath.__Global.LCreate(out P);
		SBMath.__Global.LCreate(out Q);
		SBMath.__Global.LCreate(out N);
		SBMath.__Global.LCreate(out D);
		SBMath.__Global.LCreate(out Dp);
		SBMath.__Global.LCreate(out Dq);
		SBMath.__Global.LCreate(out Qinv);
		SBMath.__Global.LCreate(out Data);
		SBMath.__Global.LCreate(out temp);
		SBMath.__Global.LCreate(out M1);
		SBMath.__Global.LCreate(out M2);
		SBMath.__Global.LCreate(out H);
		SBUtils.__Global.PointerToLInt(ref N, (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref D, (Asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref P, (Asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref Q, (Asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref Dp, (Asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref Dq, (Asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content);
		SBUtils.__Global.PointerToLInt(ref Qinv, (Asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content);
				len = Hash == null ? 0 : Hash.Length;

				// j counts the leading zero bytes of the stored modulus, so the encoded block has
				// the modulus's significant length.
				j = 0;
				maxMatch = (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
				while ((j < maxMatch) && ((Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content[j] == 0x00))
					j++;
				eMessage = new byte[((Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length) - j];
		eMessage[0] = 0;
		eMessage[1] = 1;
				// This is the same padding fill as the other overload, with i in the role of
				// count. 0xFF runs from index i + 1 down to 2, the separator at Length - len - 1
				// then overwrites the extra byte, and the hash is copied in behind it.
				i = eMessage == null ? 0 : eMessage.Length - len - 2;
				if (i >= 2)
				{
					i++;
					do
			eMessage[i] = (byte)(0xFF);
					while (--i != 1);
				}
		eMessage[eMessage == null ? 0 : eMessage.Length - len - 1] = 0;
		SBUtils.__Global.Move(Hash as Array, 0, eMessage as Array, eMessage == null ? 0 : eMessage.Length - len, len);
		SBUtils.__Global.PointerToLInt(ref Data, eMessage, eMessage == null ? 0 : eMessage.Length);
		// CRT: M1 is the block raised to Dp modulo P, and M2 the block raised to Dq modulo Q. The
		// steps below recombine them into the full result.
		SBMath.__Global.LMModPower(Data, Dp, P, ref M1, null, null, false);
		SBMath.__Global.LMModPower(Data, Dq, Q, ref M2, null, null, false);
		// H is made congruent to M1 - M2 modulo P without going negative. If M1 > M2, the plain
		// difference is used. Otherwise temp = M2 - M1, and H is P - temp, or P minus (temp mod P)
		// when temp is not below P. With P 5 and Q 3, M1 0 and M2 1 give temp 1 and H 4.
		if (SBMath.__Global.LGreater(M1, M2))
		{
			SBMath.__Global.LSub(M1, M2, ref H);
		}
		else
		{
			SBMath.__Global.LSub(M2, M1, ref temp);
			if (SBMath.__Global.LGreater(P, temp))
			{
				SBMath.__Global.LSub(P, temp, ref H);
			}
			else
			{
				SBMath.__Global.LModEx(temp, P, ref H);
				SBMath.__Global.LSub(P, H, ref temp);
				SBMath.__Global.LCopy(ref H, temp);
			}
		}
		// H times Qinv is reduced modulo P, multiplied by Q (reusing Dq as scratch) and added to
		// M2. Continuing with P 5, Q 3 and Qinv 2: 4 * 2 mod 5 = 3, 3 * 3 = 9, and 1 + 9 = 10,
		// which is 0 mod 5 and 1 mod 3. This holds when Q times Qinv is 1 modulo P.
		SBMath.__Global.LMult(H, Qinv, ref temp);
		SBMath.__Global.LModEx(temp, P, ref H);
		SBMath.__Global.LMult(H, Q, ref Dq);
		SBMath.__Global.LAdd(M2, Dq, ref temp);
		// The sum is written into Signature, and LIntToPointer sets SignatureSize.
		SBUtils.__Global.LIntToPointer(temp, ref Signature, ref SignatureSize);
		SBMath.__Global.LDestroy(ref P);
		SBMath.__Global.LDestroy(ref Q);
		SBMath.__Global.LDestroy(ref N);
		SBMath.__Global.LDestroy(ref D);
		SBMath.__Global.LDestroy(ref Dp);
		SBMath.__Global.LDestroy(ref Dq);
		SBMath.__Global.LDestroy(ref Qinv);
		SBMath.__Global.LDestroy(ref Data);
		SBMath.__Global.LDestroy(ref temp);
		SBMath.__Global.LDestroy(ref M1);
		SBMath.__Global.LDestroy(ref M2);
		SBMath.__Global.LDestroy(ref H);
	}
	return true;
}

		/// <summary>
/// Encrypts the buffer with RSA algorithm.
/// </summary>
/// <param name="InBuffer">Input data buffer.</param>
/// <param name="PublicModulus">Public modlus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="OutBuffer">Output data buffer.</param>
/// <param name="OutSize">Output data size.</param>
/// <returns>True if data is encrypted successfully, false otherwise.</returns>
public static bool Encrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PublicExponent, ref byte[] OutBuffer, ref int OutSize) {
			// Pads InBuffer as a PKCS #1 v1.5 block type 2 and raises it to PublicExponent modulo
			// PublicModulus. The block length eSize is the modulus length without its leading zero
			// bytes, and the filler bytes are taken as SBRndGenerate(255) + 1.
			int eSize, size, i;
			byte[] eMessage;
			SBMath.TLInt A, E, N, C;
			int InBufferSize;
			int PublicModulusSize;
			bool result = false;
			InBufferSize = (InBuffer == null ? 0 : InBuffer.Length);
			PublicModulusSize = (PublicModulus == null ? 0 : PublicModulus.Length);
	eSize = PublicModulusSize;

	// The loop body is empty: it only steps past leading zero bytes, decrementing eSize for each.
	for (i = 0; (eSize > 0) && (PublicModulus[i] == 0); i++, eSize--) ;
	// Eleven bytes are reserved for the 0x00 0x02 header, eight filler bytes and the separator; an
	// oversized input sets OutSize to 0. This length check runs before the capacity check, which
	// compares OutSize with the full PublicModulus length.
	if (InBufferSize > eSize - 11)
	{
		OutSize = 0;
			result = false;
			return result;
	}
	if (OutSize < PublicModulusSize)
	{
		OutSize = PublicModulusSize;
			result = false;
			return result;
	}

	size = (InBuffer == null ? 0 : InBuffer.Length);
	eMessage = new byte[eSize];
	eMessage[0] = 0;
	eMessage[1] = 2;
			// This uses the same fill pattern as Sign: filler is written from index i + 1 down to
			// 2, and the extra byte at eSize - size - 1 is then overwritten by the separator. With
			// eSize 128 and 16 input bytes, the filler covers 2..110, the separator sits at 111
			// and the data at 112..127.
			i = eSize - size - 2;
			if (i >= 2)
			{
				i++;
				do
		eMessage[i] = (byte)(SBRandom.__Global.SBRndGenerate(255) + 1);
				while (--i != 1);
			}
	eMessage[eSize - size - 1] = 0;
	
	// The input is copied to the end of the block, directly after the separator.
	SBUtils.__Global.Move(InBuffer as Array, 0, eMessage as Array, eMessage == null ? 0 : eMessage.Length - (InBuffer == null ? 0 : InBuffer.Length), (InBuffer == null ? 0 : InBuffer.Length));
	SBMath.__Global.LCreate(out A);
	SBMath.__Global.LCreate(out E);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out C);
	SBUtils.__Global.PointerToLInt(ref A, eMessage, eMessage == null ? 0 : eMessage.Length);
	SBUtils.__Global.PointerToLInt(ref E, PublicExponent, PublicExponent == null ? 0 : PublicExponent.Length);
	SBUtils.__Global.PointerToLInt(ref N, PublicModulus, PublicModulus == null ? 0 : PublicModulus.Length);
	SBMath.__Global.LMModPower(A, E, N, ref C, null, null, false);
	// LIntToPointerTrunc writes the ciphertext into OutBuffer and sets OutSize.
	SBUtils.__Global.LIntToPointerTrunc(C, ref OutBuffer, ref OutSize);
			SBMath.__Global.LDestroy(ref A);
			SBMath.__Global.LDestroy(ref E);
			SBMath.__Global.LDestroy(ref N);
			SBMath.__Global.LDestroy(ref C);
	return true;
}

		/// <summary>
/// Encrypts the buffer with RSA algorithm.
/// </summary>
/// <param name="InBuffer">Input data buffer.</param>
/// <param name="OutBuffer">Output data buffer.</param>
/// <param name="OutSize">Output data size.</param>
/// <param name="PublicModulus">Public modlus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <returns>True if data is encrypted successfully, false otherwise.</returns>
public static bool Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, SBMath.TLInt PublicModulus, SBMath.TLInt PublicExponent) {
			// Applies the same block type 2 padding, with the key given as TLInt values. OutSize
			// must cover four bytes per modulus digit. The block length is the modulus bit count
			// rounded up to bytes: a 1024-bit modulus gives (1023 >> 3) + 1 = 128.
			byte[] eMessage;
			int count, i;
			SBMath.TLInt m, c;
			int InBufferSize;
			bool result = false;
			InBufferSize = (InBuffer == null ? 0 : InBuffer.Length);
	if (OutSize < (PublicModulus.Length << 2))
	{
		OutSize = (PublicModulus.Length << 2);
			return result;
	}
	count = (int)(((SBMath.__Global.LBitCount(PublicModulus) - 1) >> 3) + 1);
			// An input longer than count - 11 returns false without changing OutSize.
			if (InBufferSize > (count - 11))
				return result;
	eMessage = new byte[count];
	eMessage[0] = 0;
	eMessage[1] = 2;
			// Each filler byte from index 2 to count - InBufferSize - 2 is redrawn until it is
			// non-zero, so no filler byte can be mistaken for the separator written next.
			for (i = 2; i <= count - InBufferSize - 2; i++)
			{
				do
					eMessage[i] = (byte)(SBRandom.__Global.SBRndGenerate(256));
				while (eMessage[i] == 0);
			}
	// The separator follows the filler, and the input fills the last InBufferSize bytes.
	eMessage[count - InBufferSize - 1] = 0;
	
	SBUtils.__Global.Move(InBuffer as Array, 0, eMessage as Array, eMessage == null ? 0 : eMessage.Length - (InBuffer == null ? 0 : InBuffer.Length), (InBuffer == null ? 0 : InBuffer.Length));
	SBMath.__Global.LCreate(out m);
	SBMath.__Global.LCreate(out c);
	SBUtils.__Global.PointerToLInt(ref m, eMessage, eMessage == null ? 0 : eMessage.Length);
	// The exponent and modulus are used directly; only m and c are temporary TLInt values here.
	SBMath.__Global.LMModPower(m, PublicExponent, PublicModulus, ref c, null, null, false);
	SBMath.__Global.LDestroy(ref m);
	// If the ciphertext's digit bytes exceed OutSize, the method returns false after releasing c;
	// m was already destroyed.
	if ((c.Length << 2) > OutSize)
	{
		SBMath.__Global.LDestroy(ref c);
			return result;
	}
	SBUtils.__Global.LIntToPointer(c, ref OutBuffer, ref OutSize);
			SBMath.__Global.LDestroy(ref c);
	return true;
}

		/// <summary>
/// Decrypts the buffer with RSA algorithm and private key.
/// </summary>
/// <param name="InBuffer">Input data buffer.</param>
/// <param name="PublicModulus">Public modlus.</param>
/// <param name="PrivateExponent">Private exponent.</param>
/// <param name="OutBuffer">Output data buffer.</param>
/// <param name="OutSize">Output data size.</param>
/// <returns>True if data is decrypted successfully, false otherwise.</returns>
public static bool Decrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize) {
			// Raises InBuffer to PrivateExponent modulo PublicModulus and normalises the result to
			// the modulus's significant length. It then strips a PKCS #1 v1.5 block of type 1 or 2
			// and copies the bytes after the first zero separator into OutBuffer.
			SBMath.TLInt A, E, N, C;
			byte[] output;
			int i, j;
			int PublicModulusSize;
			bool result = false;
			int OutBufferSize;
			PublicModulusSize = (PublicModulus == null ? 0 : PublicModulus.Length);
			OutBufferSize = OutSize;
	// OutSize is read as the capacity of OutBuffer and must reach the full modulus length, leading
	// zeros included.
	if (OutBufferSize < PublicModulusSize)
	{
		OutSize = PublicModulusSize;
			result = false;
			return result;
	}
	SBMath.__Global.LCreate(out A);
	SBMath.__Global.LCreate(out E);
	SBMath.__Global.LCreate(out N);
	SBMath.__Global.LCreate(out C);
	SBUtils.__Global.PointerToLInt(ref A, InBuffer, InBuffer == null ? 0 : InBuffer.Length);
	SBUtils.__Global.PointerToLInt(ref E, PrivateExponent, PrivateExponent == null ? 0 : PrivateExponent.Length);
	SBUtils.__Global.PointerToLInt(ref N, PublicModulus, PublicModulus == null ? 0 : PublicModulus.Length);
	SBMath.__Global.LMModPower(A, E, N, ref C, null, null, false);

	// output is sized at four bytes per digit. LIntToPointer updates j to the bytes it wrote, and
	// SetLength below trims output to j.
	j = C.Length * 4; output = new byte[j];
	SBUtils.__Global.LIntToPointer(C, ref output, ref j);

	SBMath.__Global.LDestroy(ref A);
	SBMath.__Global.LDestroy(ref E);
	SBMath.__Global.LDestroy(ref N);
	SBMath.__Global.LDestroy(ref C);
	SBUtils.__Global.SetLength(ref output, j);
	// Fewer than two bytes cannot hold the 0x00 and the block type, so such a result is rejected.
	if (j < 2)
	{
			result = false;
			return result;
	}
				// PublicModulusSize is reduced to the modulus length without leading zeros, which
				// is the length the block is compared against.
				i = 0;
				while ((i < PublicModulusSize) && (PublicModulus[i] == 0x00))
					i++;
				PublicModulusSize = PublicModulusSize - i;
	// A longer result keeps its trailing bytes; a shorter one is moved right and zero-filled in
	// front. With a 128-byte significant modulus and j 127, one zero byte is prepended, which
	// restores the block's leading 0x00.
	if (j > PublicModulusSize)
	{
			SBUtils.__Global.Move(output as Array, j - PublicModulusSize, output as Array, 0, PublicModulusSize);
			SBUtils.__Global.SetLength(ref output, PublicModulusSize);
	}
	if (j < PublicModulusSize)
	{
			SBUtils.__Global.SetLength(ref output, PublicModulusSize);
			SBUtils.__Global.Move(output as Array, 0, output as Array, PublicModulusSize - j, j);
			SBUtils.__Global.FillChar(output, PublicModulusSize - j, (byte)(0), 0);
	}
	// Both block type 2 and block type 1 are accepted; the padding bytes are skipped, not
	// inspected.
	if (((output[0] != 0) || ((output[1] != 2) && (output[1] != 1))))
	{
			result = false;
			return result;
	}
	else
	{
			// The scan starts at index 2 and stops at the first zero byte; the message is
			// everything after it.
			i = 2;
			while ((i < output.Length) && (output[i] != 0))
				i++;
	}
				// OutSize becomes the message length. OutBuffer must already be large enough,
				// since it is passed by value and cannot be resized here.
				SBUtils.__Global.Move(output as Array, i + 1, OutBuffer as Array, 0, (output == null ? 0 : output.Length) - i - 1);
				OutSize = (output == null ? 0 : output.Length) - i - 1;
	return true;
}

		/// <summary>
/// Decrypts the buffer with RSA algorithm and private key.
/// </summary>
/// <param name="InBuffer">Input data buffer.</param>
/// <param name="PrivateKeyBlob">The RSA private key blob with the key to decrypt.</param>
/// <param name="OutBuffer">Output data buffer.</param>
/// <param name="OutSize">Output data size.</param>
/// <returns>True if data is decrypted successfully, false otherwise.</returns>
public static bool Decrypt(byte[] InBuffer, byte[] PrivateKeyBlob, ref byte[] OutBuffer, ref int OutSize) {
				// Decrypts with the CRT values of a DER private key blob, checked the same way as
				// in the blob Sign overload. The recovered block is trimmed to the stored modulus
				// content length and then parsed like in the other Decrypt overload.
				SBASN1Tree.TElASN1ConstrainedTag Asn1Container, Asn1ConstrTag;
				int i;
				SBMath.TLInt P, Q, N, D, Dp, Dq, Qinv, Data, temp, M1, M2, H;
				byte[] eMessage;
				byte[] output;
			int j, k;
				bool result = false;
		Asn1Container = new SBASN1Tree.TElASN1ConstrainedTag();
		if (!Asn1Container.LoadFromBuffer(PrivateKeyBlob))
		{
				return result;
		}
		if ((Asn1Container.GetField(0).IsConstrained == false) || (Asn1Container.Count != 1))
		{
				return result;
		}
		else
		{
				Asn1ConstrTag = Asn1Container.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				if (Asn1ConstrTag.Count != 9)
				{
						return result;
				}
				else
				{
				i = 8;
					for(int tmpi = 0; tmpi <= i; tmpi++)
					{
						if (Asn1ConstrTag.GetField(tmpi).IsConstrained || (Asn1ConstrTag.GetField(tmpi).TagId != 2))
						{
								return result;
						}
					}
				}
		}
		// OutSize must reach the modulus content length as stored in the blob.
		if (OutSize < ((Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length))
		{
			OutSize = (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			result = false;
			return result;
		}
		else
		{
			SBMath.__Global.LCreate(out P);
			SBMath.__Global.LCreate(out Q);
			SBMath.__Global.LCreate(out N);
			SBMath.__Global.LCreate(out D);
			SBMath.__Global.LCreate(out Dp);
			SBMath.__Global.LCreate(out Dq);
			SBMath.__Global.LCreate(out Qinv);
			SBMath.__Global.LCreate(out Data);
			SBMath.__Global.LCreate(out temp);
			SBMath.__Global.LCreate(out M1);
			SBMath.__Global.LCreate(out M2);
			SBMath.__Global.LCreate(out H);
			SBUtils.__Global.PointerToLInt(ref N, (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
			// eMessage keeps a reference to the modulus content, so its length can still be read
			// after the numbers are destroyed.
			eMessage = (Asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
			SBUtils.__Global.PointerToLInt(ref D, (Asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref P, (Asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref Q, (Asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref Dp, (Asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref Dq, (Asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref Qinv, (Asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content);
			SBUtils.__Global.PointerToLInt(ref Data, InBuffer);
			// This is the same recombination as in the blob Sign. M1 and M2 are the residues
			// modulo P and Q, H is M1 - M2 made non-negative modulo P, and the result is M2 + Q *
			// (H * Qinv mod P).
			SBMath.__Global.LMModPower(Data, Dp, P, ref M1, null, null, false);
			SBMath.__Global.LMModPower(Data, Dq, Q, ref M2, null, null, false);
			if (SBMath.__Global.LGreater(M1, M2))
			{
				SBMath.__Global.LSub(M1, M2, ref H);
			}
			else
			{
				SBMath.__Global.LSub(M2, M1, ref temp);
				if (SBMath.__Global.LGreater(P, temp))
				{
					SBMath.__Global.LSub(P, temp, ref H);
				}
				else
				{
					SBMath.__Global.LModEx(temp, P, ref H);
					SBMath.__Global.LSub(P, H, ref temp);
					SBMath.__Global.LCopy(ref H, temp);
				}
			}
			SBMath.__Global.LMult(H, Qinv, ref temp);
			SBMath.__Global.LModEx(temp, P, ref H);
			SBMath.__Global.LMult(H, Q, ref Dq);
			SBMath.__Global.LAdd(M2, Dq, ref temp);
			j = temp.Length * 4; output = new byte[j];
			SBUtils.__Global.LIntToPointer(temp, ref output, ref j);
			SBMath.__Global.LDestroy(ref P);
			SBMath.__Global.LDestroy(ref Q);
			SBMath.__Global.LDestroy(ref N);
			SBMath.__Global.LDestroy(ref D);
			SBMath.__Global.LDestroy(ref Dp);
			SBMath.__Global.LDestroy(ref Dq);
			SBMath.__Global.LDestroy(ref Qinv);
			SBMath.__Global.LDestroy(ref Data);
			SBMath.__Global.LDestroy(ref temp);
			SBMath.__Global.LDestroy(ref M1);
			SBMath.__Global.LDestroy(ref M2);
			SBMath.__Global.LDestroy(ref H);
			SBUtils.__Global.SetLength(ref output, j);
			// k is the modulus content length from the blob. Only a longer result is cut to its
			// trailing k bytes; a shorter one is parsed as it stands.
			k = eMessage == null ? 0 : eMessage.Length;
			if (j > k)
			{
				SBUtils.__Global.Move(output as Array, j - k, output as Array, 0, k);
				SBUtils.__Global.SetLength(ref output, k);
			}
			// As in the other overload, the first byte must be 0x00 and the second 0x01 or 0x02,
			// and the message starts after the next zero byte.
			if ((output[0] != 0) || ((output[1] != 2) && (output[1] != 1)))
			{
					result = false;
					return result;
			}
			i = 2;
			while ((i < (output == null ? 0 : output.Length)) && (output[i] != 0))
				i++;
		}
		SBUtils.__Global.Move(output as Array, i + 1, OutBuffer as Array, 0, (output == null ? 0 : output.Length) - i - 1);
		OutSize = (output == null ? 0 : output.Length) - i - 1;
		return true;
}

		/// <summary>
/// Decodes RSA private key from the blob.
/// </summary>
/// <param name="Buffer">The buffer with the key blob.</param>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicModulusSize">Size of public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="PublicExponentSize">Size of public exponent.</param>
/// <param name="PrivateExponent">Private exponent.</param>
/// <param name="PrivateExponentSize">Size of private exponent.</param>
/// <returns>True if buffer is a valid RSA key blob, false otherwise.</returns>
public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize) {
		// Reads the modulus and the public and private exponents from a DER private key blob. The
		// first tag must be a constructed SEQUENCE (0x30) of at most nine primitive INTEGERs, the
		// first being the one-byte version 0x00. Once the structure passes, the three sizes are
		// always set to the stored content lengths, but bytes are copied only when every supplied
		// size was large enough. A first call with sizes 0 therefore learns the lengths, and a
		// second call with arrays of those sizes fetches the values.
		SBASN1Tree.TElASN1ConstrainedTag asn1Container, asn1ConstrTag;
		int i;
		byte[] tempBuf;
		bool result = false;
		asn1Container = new SBASN1Tree.TElASN1ConstrainedTag();
		if (!asn1Container.LoadFromBuffer(Buffer))
		{
			return result;
		}
		// Only the first top-level tag is inspected; anything after it in Buffer is ignored.
		if ((asn1Container.Count < 1) || (asn1Container.GetField(0).TagId != 0x30) || !asn1Container.GetField(0).IsConstrained)
		{
			return result;
		}
		else
		{
			asn1ConstrTag = asn1Container.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (asn1ConstrTag.Count > 9)
			{
				return result;
			}
			else
			{
			i = asn1ConstrTag.Count - 1;
				for(int tmpi = 0; tmpi <= i; tmpi++)
				{
					if ((asn1ConstrTag.GetField(tmpi).TagId != 2) || asn1ConstrTag.GetField(tmpi).IsConstrained)
					{
							return result;
					}
				}
			}
		}
		tempBuf = (asn1ConstrTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
		// The version field must be exactly one zero byte; any other version returns false with
		// the sizes untouched.
		if (((tempBuf == null ? 0 : tempBuf.Length) != 1) || (tempBuf[0] != 0x00))
		{
			return result;
		}
		// The capacity check compares against the content lengths, which include any leading zero
		// byte the DER encoding added.
		if ((PublicModulusSize < ((asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (PublicExponentSize < ((asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (PrivateExponentSize < ((asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length)))
		{
			result = false;
		}
		else
		{
			result = true;
		}
		// The sizes are written even when result is false, which is what lets callers query them.
		PublicModulusSize = (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		PublicExponentSize = (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		PrivateExponentSize = (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		if (result)
		{
			SBUtils.__Global.Move((asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PublicModulus as Array, 0, PublicModulusSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PublicExponent as Array, 0, PublicExponentSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PrivateExponent as Array, 0, PrivateExponentSize);
		}
		return result;
	}

		/// <summary>
/// Decodes RSA private key from the blob.
/// </summary>
/// <param name="Buffer">The buffer with the key blob.</param>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicModulusSize">Size of public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="PublicExponentSize">Size of public exponent.</param>
/// <param name="PrivateExponent">Private exponent.</param>
/// <param name="PrivateExponentSize">Size of private exponent.</param>
/// <param name="P">First prime.</param>
/// <param name="PSize">Size of first prime buffer.</param>
/// <param name="Q">Second prime.</param>
/// <param name="QSize">Size of second prime buffer.</param>
/// <param name="E1">First exponent value.</param>
/// <param name="E1Size">Size of first exponent value buffer.</param>
/// <param name="E2">Second exponent value.</param>
/// <param name="E2Size">Size of second exponent value buffer.</param>
/// <param name="U">Coefficient.</param>
/// <param name="USize">Size of coefficient buffer.</param>
/// <returns>True if buffer is a valid RSA key blob, false otherwise.</returns>
public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] E1, ref int E1Size, ref byte[] E2, ref int E2Size, ref byte[] U, ref int USize) {
		// Works like the three-value overload, but the SEQUENCE must hold exactly nine INTEGERs
		// and all eight values after the version are returned: modulus, public and private
		// exponents, P, Q, the CRT exponents E1 and E2, and the coefficient U. The same query
		// pattern applies: all eight sizes are reported once the structure and version pass, and
		// bytes are copied only when every buffer is large enough.
		SBASN1Tree.TElASN1ConstrainedTag asn1Container, asn1ConstrTag;
		int i;
		byte[] tempBuf;
		bool result = false;
		asn1Container = new SBASN1Tree.TElASN1ConstrainedTag();
		if (!asn1Container.LoadFromBuffer(Buffer))
		{
			return result;
		}
		if ((asn1Container.Count < 1) || (asn1Container.GetField(0).TagId != 0x30) || !asn1Container.GetField(0).IsConstrained)
		{
			return result;
		}
		else
		{
			asn1ConstrTag = asn1Container.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (asn1ConstrTag.Count != 9)
			{
				return result;
			}
			else
			{
			i = 8;
				for(int tmpi = 0; tmpi <= i; tmpi++)
				{
					if ((asn1ConstrTag.GetField(tmpi).TagId != 2) || asn1ConstrTag.GetField(tmpi).IsConstrained)
					{
							return result;
					}
				}
			}
		}
		tempBuf = (asn1ConstrTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
		if (((tempBuf == null ? 0 : tempBuf.Length) != 1) || (tempBuf[0] != 0x00))
		{
			return result;
		}
		if ((PublicModulusSize < ((asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (PublicExponentSize < ((asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (PrivateExponentSize < ((asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (PSize < ((asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (QSize < ((asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (E1Size < ((asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (E2Size < ((asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content.Length)) || (USize < ((asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content.Length)))
		{
			result = false;
		}
		else
		{
			result = true;
		}
		// The sizes are updated regardless of result, so a call with zero sizes reports what to
		// allocate.
		PublicModulusSize = (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		PublicExponentSize = (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		PrivateExponentSize = (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		PSize = (asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		QSize = (asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		E1Size = (asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		E2Size = (asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		USize = (asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
		if (result)
		{
			SBUtils.__Global.Move((asn1ConstrTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PublicModulus as Array, 0, PublicModulusSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PublicExponent as Array, 0, PublicExponentSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, PrivateExponent as Array, 0, PrivateExponentSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, P as Array, 0, PSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, Q as Array, 0, QSize);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(6) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, E1 as Array, 0, E1Size);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(7) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, E2 as Array, 0, E2Size);
			SBUtils.__Global.Move((asn1ConstrTag.GetField(8) as SBASN1Tree.TElASN1SimpleTag).Content as Array, 0, U as Array, 0, USize);
		}
		return result;
	}

		/// <summary>
/// Encodes RSA private key to a blob.
/// </summary>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="PrivateExponent">Private exponent.</param>
/// <param name="Prime1">First prime.</param>
/// <param name="Prime2">Second prime.</param>
/// <param name="Exponent1">First exponent value.</param>
/// <param name="Exponent2">Second exponent value.</param>
/// <param name="Coef">Coefficient.</param>
/// <param name="OutBuffer">The buffer for storing the resulting blob.</param>
/// <param name="OutSize">Size of resulting blob.</param>
/// <returns>True if blob was encoded successfully, false otherwise.</returns>
public static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, byte[] Prime1, byte[] Prime2, byte[] Exponent1, byte[] Exponent2, byte[] Coef, ref byte[] OutBuffer, ref int OutSize) {
		// Writes a DER SEQUENCE of version 0 followed by eight INTEGERs, in the order the
		// nine-field decoder reads them, each written through asymWriteInteger. SaveToBuffer's
		// outcome is the result, with OutSize handled by that call.
		SBASN1Tree.TElASN1ConstrainedTag KeyTag = new SBASN1Tree.TElASN1ConstrainedTag();
		SBASN1Tree.TElASN1SimpleTag IntegerValue;
		KeyTag.TagId = (byte)(0x30);

		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		IntegerValue.TagId = (byte)(0x2);
		// The version content is a single zero byte from GetByteArrayFromByte.
		IntegerValue.Content = SBUtils.__Global.GetByteArrayFromByte(0);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PublicModulus);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PublicExponent);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PrivateExponent);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, Prime1);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, Prime2);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, Exponent1);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, Exponent2);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, Coef);
		return KeyTag.SaveToBuffer(ref OutBuffer, ref OutSize);
}

		/// <summary>
/// Checks if the key is consistent.
/// </summary>
/// <param name="Blob">The private key blob to check.</param>
/// <returns>True if key is valid, false otherwise.</returns>
public static bool IsValidKey(byte[] Blob) {
		// Checks a private key blob for consistency. Both primes must pass LIsPrime, their product
		// must equal the modulus, and the public exponent times the private exponent must leave
		// remainder 1 modulo (P - 1)(Q - 1). For example, P 5, Q 11, e 3 and d 27 give 81 mod 40 =
		// 1, so that key passes.
		byte[] buf = null, buf2 = null, buf3 = null, buf4 = null, buf5 = null, buf6 = null, buf7 = null, buf8 = null;
		int l1, l2, l3, l4, l5, l6, l7, l8;
				SBMath.TLInt tempint, tempint2, tempint3, tempint4, tempint5, tempint6;
		bool result = false;
		l1 = 0;
		l2 = 0;
		l3 = 0;
		l4 = 0;
		l5 = 0;
		l6 = 0;
		l7 = 0;
		l8 = 0;
		// The first call, with all sizes 0, only learns the eight field lengths. The key is
		// rejected if the modulus, either exponent or either prime is empty.
		DecodePrivateKey(Blob, ref buf, ref l1, ref buf2, ref l2, ref buf3, ref l3, ref buf4, ref l4, ref buf5, ref l5, ref buf6, ref l6, ref buf7, ref l7, ref buf8, ref l8);
		if ((l1 <= 0) || (l2 <= 0) || (l3 <= 0) || (l4 <= 0) || (l5 <= 0))
			return result;
		// Buffers are allocated at the reported sizes and the blob is decoded again, this time
		// copying the values.
		buf = new byte[l1];
		buf2 = new byte[l2];
		buf3 = new byte[l3];
		buf4 = new byte[l4];
		buf5 = new byte[l5];
		buf6 = new byte[l6];
		buf7 = new byte[l7];
		buf8 = new byte[l8];
		if (!DecodePrivateKey(Blob, ref buf, ref l1, ref buf2, ref l2, ref buf3, ref l3, ref buf4, ref l4, ref buf5, ref l5, ref buf6, ref l6, ref buf7, ref l7, ref buf8, ref l8))
			return result;
		SBMath.__Global.LCreate(out tempint4);
		SBMath.__Global.LCreate(out tempint3);
		SBMath.__Global.LCreate(out tempint);
		SBMath.__Global.LCreate(out tempint2);
		SBMath.__Global.LCreate(out tempint5);
		SBMath.__Global.LCreate(out tempint6);
		try
		{
			SBUtils.__Global.PointerToLInt(ref tempint, buf4);
			SBUtils.__Global.PointerToLInt(ref tempint2, buf5);
			// tempint holds P and tempint2 holds Q; the modulus is compared with their product
			// only when both are prime.
			if (SBMath.__Global.LIsPrime(tempint, null, null, false) && SBMath.__Global.LIsPrime(tempint2, null, null, false))
			{
				SBUtils.__Global.PointerToLInt(ref tempint5, buf);
				SBMath.__Global.LMult(tempint, tempint2, ref tempint6);
				if (SBMath.__Global.LEqual(tempint6, tempint5))
				{
					SBUtils.__Global.PointerToLInt(ref tempint4, buf3);
					SBUtils.__Global.PointerToLInt(ref tempint3, buf2);
					// LDec turns P and Q into P - 1 and Q - 1 in place, and their product goes
					// into tempint6.
					SBMath.__Global.LDec(ref tempint);
					SBMath.__Global.LDec(ref tempint2);
					SBMath.__Global.LMult(tempint, tempint2, ref tempint6);
					// tempint5 takes the private exponent times the public exponent. Its remainder
					// modulo tempint6, minus one, must be zero, which LNull tests.
					SBMath.__Global.LMult(tempint4, tempint3, ref tempint5);
					SBMath.__Global.LMod(tempint5, tempint6, ref tempint);
					SBMath.__Global.LDec(ref tempint);
					result = SBMath.__Global.LNull(tempint);
				}
			}
		}
		finally
		{
			SBMath.__Global.LDestroy(ref tempint4);
			SBMath.__Global.LDestroy(ref tempint3);
			SBMath.__Global.LDestroy(ref tempint);
			SBMath.__Global.LDestroy(ref tempint2);
			SBMath.__Global.LDestroy(ref tempint5);
			SBMath.__Global.LDestroy(ref tempint6);
		}
		return result;
}

		/// <summary>
/// Decodes RSA public key from the blob.
/// </summary>
/// <param name="Buffer">The buffer with the key blob.</param>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicModulusSize">Size of public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="PublicExponentSize">Size of public exponent.</param>
/// <param name="AlgID">Algorithm.</param>
/// <param name="InnerValuesOnly">Specifies whether to process inner values only.</param>
/// <returns>True if buffer is a valid RSA key blob, false otherwise.</returns>
public static bool DecodePublicKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] AlgID, bool InnerValuesOnly = false) {
		// Parses an RSA public key. By default Buffer must be a SEQUENCE holding two things: a
		// SEQUENCE whose first element is an OID equal to SB_OID_RSAENCRYPTION, and a BIT STRING
		// whose bytes after the first encode an inner SEQUENCE of two INTEGERs, modulus then
		// exponent. With InnerValuesOnly, Buffer is that inner SEQUENCE itself. Short buffers get
		// the needed sizes back and false.
		SBASN1Tree.TElASN1ConstrainedTag c1, c2, c3;
		byte[] buf;
		int s1, s2;
		bool result = false;
				if (!InnerValuesOnly)
				{
					c1 = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						// Each brace-less if guards the next one, so failing any structure check
						// leaves result false and falls through to the finally.
						if (c1.LoadFromBuffer(Buffer, 0, Buffer == null ? 0 : Buffer.Length))
						if ((c1.Count == 1) && c1.GetField(0).CheckType((byte)0x30, true))
						{
							c2 = c1.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
							if ((c2.Count == 2) && c2.GetField(0).CheckType(0x30, true) && c2.GetField(1).CheckType(0x3, false))
							if ((c2.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).CheckType(0x6, false) && SBUtils.__Global.CompareContent(((c2.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_RSAENCRYPTION))
							{
								// AlgID is set as soon as the OID matches, even if the key inside
								// later fails to parse or does not fit.
								AlgID = ((c2.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
								buf = (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
								// the first byte of the public key bit string is always zero
								buf = SBUtils.__Global.Copy(buf, 1, (buf == null ? 0 : buf.Length) - 1);

								// c3 parses the rest of the bit string as a DER buffer of its own.
								c3 = new SBASN1Tree.TElASN1ConstrainedTag();
								try
								{
									if (c3.LoadFromBuffer(buf))
									if ((c3.Count == 1) && c3.GetField(0).CheckType(0x30, true))
									{
										c2 = c3.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
										if ((c2.Count == 2) && c2.GetField(0).CheckType((byte)0x2, false) && c2.GetField(1).CheckType((byte)0x2, false))
										{
											s1 = (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
											s2 = (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
											// When either buffer is too small, both sizes are
											// replaced with the stored lengths and result stays
											// false. Otherwise both values are copied and their
											// sizes reported.
											if ((PublicModulusSize < s1) || (PublicExponentSize < s2))
											{
												PublicModulusSize = s1;
												PublicExponentSize = s2;
											}
											else
											{
												buf = (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
												PublicModulusSize = buf == null ? 0 : buf.Length;
												SBUtils.__Global.Move(buf as Array, 0, PublicModulus as Array, 0, PublicModulusSize);
												buf = (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
												PublicExponentSize = buf == null ? 0 : buf.Length;
												SBUtils.__Global.Move(buf as Array, 0, PublicExponent as Array, 0, PublicExponentSize);
												result = true;
											}
										}
									}
								}
								finally
								{
									// FreeAndNil takes an object by ref, so the tag goes through
									// an object temporary whose value is then cast back into c3.
									object __tmpc3 = c3;
										SBUtils.__Global.FreeAndNil(ref __tmpc3);
										c3 = __tmpc3 as SBASN1Tree.TElASN1ConstrainedTag;
								}
							}
						}
					}
					finally
					{
						object __tmpc1 = c1;
							SBUtils.__Global.FreeAndNil(ref __tmpc1);
							c1 = __tmpc1 as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}
				else
				{
					// On the InnerValuesOnly path, the same two-INTEGER parsing and size handling
					// applies without the outer wrapper, and AlgID is left unchanged.
					c3 = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						if (c3.LoadFromBuffer(Buffer))
						if ((c3.Count == 1) && c3.GetField(0).CheckType((byte)0x30, true))
						{
							c2 = c3.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
							if ((c2.Count == 2) && c2.GetField(0).CheckType((byte)0x2, false) && c2.GetField(1).CheckType((byte)0x2, false))
							{
								s1 = (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
								s2 = (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null ? 0 : (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
								if ((PublicModulusSize < s1) || (PublicExponentSize < s2))
								{
									PublicModulusSize = s1;
									PublicExponentSize = s2;
								}
								else
								{
									buf = (c2.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
									PublicModulusSize = buf == null ? 0 : buf.Length;
									SBUtils.__Global.Move(buf as Array, 0, PublicModulus as Array, 0, PublicModulusSize);
									buf = (c2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
									PublicExponentSize = buf == null ? 0 : buf.Length;
									SBUtils.__Global.Move(buf as Array, 0, PublicExponent as Array, 0, PublicExponentSize);
									result = true;
								}
							}
						}
					}
					finally
					{
						object __tmpc3 = c3;
							SBUtils.__Global.FreeAndNil(ref __tmpc3);
							c3 = __tmpc3 as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}
		return result;
}

		/// <summary>
/// Encodes RSA public key to a blob.
/// </summary>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="AlgID">Algorithm.</param>
/// <param name="OutBuffer">The buffer for storing the resulting blob.</param>
/// <param name="OutSize">Size of resulting blob.</param>
/// <param name="InnerValuesOnly">Determines whether to encode inner value only.</param>
/// <returns>True if blob was encoded successfully, false otherwise.</returns>
public static bool EncodePublicKey(byte[] PublicModulus, byte[] PublicExponent, byte[] AlgID, ref byte[] OutBuffer, ref int OutSize, bool InnerValuesOnly = false) {
		// Builds the structure DecodePublicKey reads. By default this is a SEQUENCE of an
		// algorithm SEQUENCE (the OID from AlgID plus a NULL) and a BIT STRING holding a zero byte
		// followed by the DER SEQUENCE of modulus and exponent. With InnerValuesOnly, only that
		// inner SEQUENCE is written. Integers pass through FormatIntegerValue, so values with the
		// top bit set gain a leading zero.
		byte[] buf = null;
		SBASN1Tree.TElASN1ConstrainedTag KeyInfoTag, c;
		SBASN1Tree.TElASN1SimpleTag t;
		int i;
		bool result = false;
				if (!InnerValuesOnly)
				{
					KeyInfoTag = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						KeyInfoTag.TagId = (byte)(0x30);
						// AddField(true) adds a constructed field, which is cast to the
						// constrained tag type; the integers, OID, NULL and bit string use
						// primitive fields.
						c = KeyInfoTag.GetField(KeyInfoTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
						c.TagId = (byte)(0x30);
						t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
						t.TagId = (byte)(0x6);
						t.Content = AlgID;
						t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
						t.TagId = (byte)(0x5);
						// NULL
						t.Content = SBUtils.__Global.EmptyBuffer;
						// c is reassigned to a standalone tag. The algorithm SEQUENCE it pointed
						// to stays owned by KeyInfoTag, and only the standalone tag is freed in
						// the finally below.
						c = new SBASN1Tree.TElASN1ConstrainedTag();
						try
						{
							c.TagId = (byte)(0x30);
							t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
							t.TagId = (byte)(0x2);
							t.Content = FormatIntegerValue(PublicModulus);
							t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
							t.TagId = (byte)(0x2);
							t.Content = FormatIntegerValue(PublicExponent);
							i = 0;
							// The first SaveToBuffer call, with a zero size, only yields the
							// needed length in i. buf is then sized to i, and the second call does
							// the actual encoding.
							c.SaveToBuffer( ref buf, ref i );
							SBUtils.__Global.SetLength( ref buf, i );
							if (!c.SaveToBuffer(ref buf, ref i))
								return result;
							SBUtils.__Global.SetLength(ref buf, i);
							// A zero byte is prepended as the bit string's unused-bits count,
							// matching the byte DecodePublicKey drops.
							buf = (byte[])(SBUtils.__Global.BytesOfString("\x0") + (SBUtils.TBufferTypeConst)buf);
						}
						finally
						{
							object __tmpc = c;
									SBUtils.__Global.FreeAndNil(ref __tmpc);
									c = __tmpc as SBASN1Tree.TElASN1ConstrainedTag;
						}
						t = KeyInfoTag.GetField(KeyInfoTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
						t.TagId = (byte)(0x3);
						t.Content = buf;
						// result is SaveToBuffer's outcome; the early return above bypasses this
						// line and leaves result false.
						result = KeyInfoTag.SaveToBuffer(ref OutBuffer, ref OutSize);
					}
					finally
					{
						object __tmpc1 = KeyInfoTag;
							SBUtils.__Global.FreeAndNil(ref __tmpc1);
							KeyInfoTag = __tmpc1 as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}
				else
				{
					c = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						c.TagId = (byte)(0x30);
						t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
						t.TagId = (byte)(0x2);
						t.Content = FormatIntegerValue(PublicModulus);
						t = c.GetField(c.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
						t.TagId = (byte)(0x2);
						t.Content = FormatIntegerValue(PublicExponent);
						i = 0;
						result = c.SaveToBuffer(ref OutBuffer, ref OutSize);
					}
					finally
					{
						object __tmpc2 = c;
							SBUtils.__Global.FreeAndNil(ref __tmpc2);
							c = __tmpc2 as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}
		return result;
}

		/// <summary>
/// Encrypts a buffer with RSAES-OAEP-ENCRYPT algorithm.
/// </summary>
/// <param name="InBuffer">The buffer with plaintext.</param>
/// <param name="InStartIndex">The start index in plaintext.</param>
/// <param name="InSize">The size of plaintext.</param>
/// <param name="PublicModulus">The RSA public key modulus.</param>
/// <param name="PublicModulusStartIndex">The start index in public key modulus buffer.</param>
/// <param name="PublicModulusSize">The size of public key modulus.</param>
/// <param name="PublicExponent">The RSA public key exponent.</param>
/// <param name="PublicExponentStartIndex">The start index in public key exponent buffer.</param>
/// <param name="PublicExponentSize">The size of public key exponent.</param>
/// <param name="Salt">Salt for OAEP.</param>
/// <param name="SaltStartIndex">The start index in salt buffer.</param>
/// <param name="SaltSize">The size of salt.</param>
/// <param name="HashAlg">The hash algorithm index to use for mask generation.</param>
/// <param name="OutBuffer">The buffer used to store the encrypted data.</param>
/// <param name="OutStartIndex">The start index in output buffer.</param>
/// <param name="OutSize">Size of the output buffer (and created encrypted data).</param>
/// <returns>True if encryption is successful, false otherwise.</returns>
public static bool EncryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStartIndex, int PublicExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize) {
		// Performs OAEP encoding followed by the public-key power. It hashes the Salt bytes,
		// builds DB = hash || zero padding || 0x01 || message, masks DB with MGF1 of a random
		// seed, masks the seed with MGF1 of the masked DB, and prefixes a zero byte. The encoded
		// message is as long as the modulus without leading zeros and is passed to
		// PerformExponentiation.
		int hashLen;
		int psLen;
		int dbLen;
		int seedLen;
		byte[] sHash, db, ps, seed;
		byte[] em;
		byte[] seedMask;
		byte[] maskedDB;
		int i;
		SBHashFunction.TElHashFunction hash;
		bool result = false;
				// GetDigestSizeBits returns -1 for an unknown algorithm; otherwise the bit count
				// is shifted down to bytes.
				hashLen = SBConstants.__Global.GetDigestSizeBits(HashAlg);
				if (hashLen == -1)
				{
					return result;
				}
				hashLen = hashLen >> 3;
				// Strips leading zero bytes from the modulus by advancing PublicModulusStartIndex
				// and shrinking PublicModulusSize, so k from here on is the significant modulus
				// length.
				for (i = PublicModulusStartIndex; (PublicModulusSize > 0) && (PublicModulus[i] == 0); i++, PublicModulusSize--) ;
				PublicModulusStartIndex = i;
				// The message may be at most k - 2*hashLen - 2 bytes, which is 86 for k 128 and a
				// 20-byte digest. A longer message returns false with OutSize unchanged.
				if (InSize > PublicModulusSize - 2 * hashLen - 2)
				{
					return result;
				}
				if (OutSize < PublicModulusSize)
				{
					OutSize = PublicModulusSize;
					return result;
				}
		//1st step
		hash = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
		hash.Update(Salt, SaltStartIndex, SaltSize);
		sHash = hash.Finish();
		object __tmphash = hash;
				SBUtils.__Global.FreeAndNil(ref __tmphash);
				hash = __tmphash as SBHashFunction.TElHashFunction;
		// psLen zero bytes of padding make DB exactly k - hashLen - 1 bytes long: for k 128, 20 +
		// (86 - InSize) + 1 + InSize = 107.
		psLen = PublicModulusSize - InSize - 2 * hashLen - 2;
		ps = new byte[psLen];
		db = new byte[hashLen + psLen + InSize + 1];
		SBUtils.__Global.Move(sHash as Array, 0, db as Array, 0, hashLen);
		// ps is a fresh zeroed array, so copying it writes the zero padding.
		SBUtils.__Global.Move(ps as Array, 0, db as Array, hashLen, psLen);
		db[hashLen + psLen] = (byte)(0x01);
		SBUtils.__Global.Move(InBuffer as Array, InStartIndex, db as Array, hashLen + psLen + 1, InSize);

		//2nd step
		seed = new byte[hashLen];
		// The seed is hashLen fresh random bytes, so encrypting the same message twice gives
		// different results.
		SBRandom.__Global.SBRndGenerate(seed, 0, hashLen);
		//2nd & 5th sup step
		seedMask = MGF1(seed, 0, hashLen, PublicModulusSize - hashLen - 1, HashAlg);
				dbLen = (db == null ? 0 : db.Length) - 1;
				for (i = 0; i <= dbLen; i++)
		{
			db[i] = (byte)((int)db[i] ^ seedMask[i]);
		}

		//3rd step
		//2nd & 5th sup steps
		maskedDB = MGF1(db, 0, db == null ? 0 : db.Length, hashLen, HashAlg);
				seedLen = (seed == null ? 0 : seed.Length) - 1;
				for (i = 0; i <= seedLen; i++)
		{
			seed[i] = (byte)((int)(seed[i] ^ maskedDB[i]));
		}

		//4th step
		em = new byte[PublicModulusSize];
		em[0] = (byte)(0x00);
		SBUtils.__Global.Move(seed as Array, 0, em as Array, 1, hashLen);
		SBUtils.__Global.Move(db as Array, 0, em as Array, 1 + hashLen, db == null ? 0 : db.Length);

		//5th step
		return PerformExponentiation(PublicModulus, PublicModulusStartIndex, PublicModulusSize, PublicExponent, PublicExponentStartIndex, PublicExponentSize, em, 0, em == null ? 0 : em.Length, OutBuffer, OutStartIndex, ref OutSize);
}

		/// <summary>
/// Decrypts a buffer with RSAES-OAEP-DECRYPT algorithm.
/// </summary>
				public static bool DecryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PrivateExponent, int PrivateExponentStartIndex, int PrivateExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
				{
					// Reverses EncryptOAEP with a bare private exponent. It takes the power with
					// PerformExponentiation, left-pads the result to k - 1 bytes, unmasks the seed
					// and then DB, and compares DB's leading hashLen bytes with the hash of the
					// Salt bytes. A run of zero bytes and a 0x01 must follow, and the message
					// after them is copied to OutBuffer at OutStartIndex.
					int hashLen;
					int emLen;
					int psLen;
					int i;
					int seedLen, dbLen;
					byte[] emByte, em, db, dbMask, seed, seedMask, sHash;
					SBHashFunction.TElHashFunction hash;
					bool result = false;
					hashLen = SBConstants.__Global.GetDigestSizeBits(HashAlg);
					if (hashLen == -1)
					{
						return result;
					}
					hashLen = hashLen >> 3;
					// This capacity check uses the modulus size before its leading zeros are
					// stripped.
					if (OutSize < PublicModulusSize - 2 * hashLen - 2)
					{
						OutSize = PublicModulusSize - 2 * hashLen - 2;
						return result;
					}
					for (i = PublicModulusStartIndex; (PublicModulusSize > 0) && (PublicModulus[i] == 0); i++, PublicModulusSize--) ;
					PublicModulusStartIndex = i;
					// Leading zeros are stripped from the ciphertext as well; its significant
					// length may not exceed the modulus's.
					for (i = InStartIndex; (InSize > 0) && (InBuffer[i] == 0); i++, InSize--) ;
					InStartIndex = i;
					if (InSize > PublicModulusSize)
					{
						return result;
					}
					if (PublicModulusSize < 2 * hashLen + 2)
					{
						return result;
					}
					// emLen is k rounded up to a multiple of four, so it passes
					// PerformExponentiation's OutSize check: k 128 gives 128, and k 129 gives
					// ((128 >> 2) + 1) << 2 = 132.
					emLen = ((PublicModulusSize - 1) >> 2) + 1 << 2;
					emByte = new byte[emLen];
					em = emByte;
					// emLen is passed by ref and comes back as the byte count written into em.
					PerformExponentiation(PublicModulus, PublicModulusStartIndex, PublicModulusSize, PrivateExponent, PrivateExponentStartIndex, PrivateExponentSize, InBuffer, InStartIndex, InSize, em, 0, ref emLen);
					// Leading zeros are skipped: i ends at the first non-zero byte and emLen
					// counts the bytes from there. More than k - 1 significant bytes means the
					// value exceeds what EM without its 0x00 prefix can hold.
					for (i = 0; (emLen > 0) && (emByte[i] == 0); i++, emLen--) ;
					if (emLen > PublicModulusSize - 1)
					{
						return result;
					}
					// the masked seed may begin with zero bytes too: EM's k-1 bytes are the value zero-filled in front
					em = emByte = SBUtils.__Global.SBConcatArrays(new byte[PublicModulusSize - 1 - emLen], SBUtils.__Global.CloneArray(emByte, i, emLen));
					i = 0;
					hash = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
					hash.Update(Salt, SaltStartIndex, SaltSize);
					sHash = hash.Finish();
					object __tmphash = hash;
								SBUtils.__Global.FreeAndNil(ref __tmphash);
								hash = __tmphash as SBHashFunction.TElHashFunction;
					seed = new byte[hashLen];
					// The first hashLen bytes of the k - 1 byte buffer are the masked seed; the
					// remaining k - hashLen - 1 bytes, counted by psLen here, are the masked DB.
					SBUtils.__Global.Move(em as Array, i, seed as Array, 0, hashLen);
					i += hashLen;
					psLen = PublicModulusSize - hashLen - 1;
					db = new byte[psLen];
					SBUtils.__Global.Move(emByte as Array, i, db as Array, 0, psLen);
					// 3
					seedMask = MGF1(db, 0, psLen, hashLen, HashAlg);
					seedLen = hashLen - 1;
					for (i = 0; i <= seedLen; i++)
					{
						seed[i] = (byte)((int)(seed[i] ^ seedMask[i]));
					}
					// Step 2
					dbMask = MGF1(seed, 0, hashLen, psLen, HashAlg);
					dbLen = psLen - 1;
					for (i = 0; i <= dbLen; i++)
					{
						db[i] = (byte)((int)db[i] ^ dbMask[i]);
					}
					// Step 1
					seed = new byte[hashLen];
					SBUtils.__Global.Move(db as Array, 0, seed as Array, 0, hashLen);
					// The first hashLen bytes of DB must equal the hash of the Salt bytes.
					if (!SBUtils.__Global.CompareMem(seed, 0, sHash, 0, hashLen))
					{
						return result;
					}
					// psLen now counts the DB bytes after the hash. The loop skips zero padding,
					// and the byte after it must be 0x01. With k 128, a 20-byte digest and a
					// 10-byte message, 87 bytes remain, 76 zeros are skipped to index 96, 0x01 is
					// found there, and 10 bytes from index 97 are copied.
					psLen = psLen - hashLen;
					for (i = hashLen; (psLen > 0) && (db[i] == 0); i++, psLen--) ;
					if ((psLen == 0) || (db[i] != 1))
					{
						return result;
					}
					i++;
					psLen--;
					// OutSize becomes the message length. OutBuffer is written from OutStartIndex
					// and is not resized.
					OutSize = psLen;
					SBUtils.__Global.Move(db as Array, i, OutBuffer as Array, OutStartIndex, OutSize);
					return true;
				}

		/// <summary>
/// Decrypts a buffer with RSAES-OAEP-DECRYPT algorithm.
/// </summary>
public static bool DecryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] Blob, int BlobStartIndex, int BlobSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize) {
		// Uses the same OAEP decoding as the other overload, but the key comes from a DER blob.
		// The blob is read here only for the modulus; the CRT overload of PerformExponentiation
		// uses it in full. DecodePrivateKey is called twice on a copy of the blob slice, first
		// with zero sizes to learn the lengths, then with arrays of those lengths.
		int hashLen;
		int emLen;
		int psLen;
		int i;
		int seedLen, dbLen;
		byte[] emByte, em, db, dbMask, seed, seedMask, sHash;
		SBHashFunction.TElHashFunction hash;
		bool result = false;
		int PublicModulusSize, PrivateExponentSize, PublicExponentSize;
		byte[] PublicModulus = null, PublicExponent = null, PrivateExponent = null;

		hashLen = SBConstants.__Global.GetDigestSizeBits(HashAlg);
		if (hashLen == -1)
		{
			return result;
		}
		hashLen = hashLen >> 3;
		PublicModulusSize = 0;
		PublicExponentSize = 0;
		PrivateExponentSize = 0;
		// Cloning the slice gives DecodePrivateKey a zero-based array holding only the blob.
		DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize);
		if ((PublicModulusSize <= 0) || (PublicExponentSize <= 0) || (PrivateExponentSize <= 0))
			return result;
		// Capacity is checked against the stored modulus length, which can include a DER sign
		// byte.
		if (OutSize < PublicModulusSize - 2 * hashLen - 2)
		{
			OutSize = PublicModulusSize - 2 * hashLen - 2;
			return result;
		}
		SBUtils.__Global.SetLength(ref PublicModulus, PublicModulusSize);
		SBUtils.__Global.SetLength(ref PublicExponent, PublicExponentSize);
		SBUtils.__Global.SetLength(ref PrivateExponent, PrivateExponentSize);
		DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize);
		// The loop only subtracts leading zeros from PublicModulusSize; PublicModulus itself is
		// not read after this.
		for (i = 0; (PublicModulusSize > 0) && (PublicModulus[i] == 0); i++, PublicModulusSize--) ;
		if (PublicModulusSize < 2 * hashLen + 2)
		{
			return result;
		}
		// This is one byte more than k rounded up to a multiple of four, so OutSize still covers
		// the blob's modulus content when it carries a leading zero; k 128 gives 129.
		emLen = (((PublicModulusSize - 1) >> 2) + 1 << 2) + 1;
		emByte = new byte[emLen];
		em = emByte;
		// The CRT overload decodes the blob again, writes at most the stored modulus length into
		// em, and sets emLen.
		PerformExponentiation(Blob, BlobStartIndex, BlobSize, InBuffer, InStartIndex, InSize, em, 0, ref emLen);
		for (i = 0; (emLen > 0) && (emByte[i] == 0); i++, emLen--) ;
		if (emLen > PublicModulusSize - 1)
		{
			return result;
		}
		// the masked seed may begin with zero bytes too: EM's k-1 bytes are the value zero-filled in front
		em = emByte = SBUtils.__Global.SBConcatArrays(new byte[PublicModulusSize - 1 - emLen], SBUtils.__Global.CloneArray(emByte, i, emLen));
		i = 0;
		hash = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
		hash.Update(Salt, SaltStartIndex, SaltSize);
		sHash = hash.Finish();
		object __tmphash = hash;
		SBUtils.__Global.FreeAndNil(ref __tmphash);
		hash = __tmphash as SBHashFunction.TElHashFunction;

		seed = new byte[hashLen];
		SBUtils.__Global.Move(em as Array, i, seed as Array, 0, hashLen);
		i += hashLen;
		psLen = PublicModulusSize - hashLen - 1;
		db = new byte[psLen];
		SBUtils.__Global.Move(emByte as Array, i, db as Array, 0, psLen);
		// 3
		seedMask = MGF1(db, 0, psLen, hashLen, HashAlg);
		seedLen = hashLen - 1;
		for (i = 0; i <= seedLen; i++)
		{
			seed[i] = (byte)((int)(seed[i] ^ seedMask[i]));
		}
		// Step 2
		dbMask = MGF1(seed, 0, hashLen, psLen, HashAlg);
		dbLen = psLen - 1;
		for (i = 0; i <= dbLen; i++)
		{
			db[i] = (byte)((int)db[i] ^ dbMask[i]);
		}
		// Step 1
		seed = new byte[hashLen];
		SBUtils.__Global.Move(db as Array, 0, seed as Array, 0, hashLen);
		if (!SBUtils.__Global.CompareMem(seed, 0, sHash, 0, hashLen))
		{
			return result;
		}
		psLen = psLen - hashLen;
		for (i = hashLen; (psLen > 0) && (db[i] == 0); i++, psLen--) ;
		if ((psLen == 0) || (db[i] != 1))
		{
			return result;
		}
		i++;
		psLen--;
		OutSize = psLen;
		SBUtils.__Global.Move(db as Array, i, OutBuffer as Array, OutStartIndex, OutSize);
		return true;
}

		/// <summary>
/// Encodes RSA private key to a blob.
/// </summary>
/// <param name="PublicModulus">Public modulus.</param>
/// <param name="PublicExponent">Public exponent.</param>
/// <param name="PrivateExponent">Private exponent.</param>
/// <param name="OutBuffer">The buffer for storing the resulting blob.</param>
/// <param name="OutSize">Size of resulting blob.</param>
/// <returns>True if blob was encoded successfully, false otherwise.</returns>
public static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize) {
		// Writes a four-INTEGER SEQUENCE: version 0, modulus, public exponent and private
		// exponent. The three-value DecodePrivateKey accepts this, while the nine-field decoder
		// and the CRT paths require exactly nine fields.
		SBASN1Tree.TElASN1ConstrainedTag KeyTag = new SBASN1Tree.TElASN1ConstrainedTag();
		SBASN1Tree.TElASN1SimpleTag IntegerValue;
		KeyTag.TagId = (byte)(0x30);

		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		IntegerValue.TagId = (byte)(0x2);
		IntegerValue.Content = SBUtils.__Global.GetByteArrayFromByte(0);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PublicModulus);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PublicExponent);
		IntegerValue = KeyTag.GetField(KeyTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SBASN1Tree.__Global.asymWriteInteger(IntegerValue, PrivateExponent);
		return KeyTag.SaveToBuffer(ref OutBuffer, ref OutSize);
}

		/// <summary>
/// Creates an RSAPSS signature for a given hash value.
/// </summary>
/// <param name="HashValue">Hash value.</param>
/// <param name="HashValueStart">Index in the hash value buffer where data begins.</param>
/// <param name="HashValueSize">Size of the hash value.</param>
/// <param name="HashAlgorithm">Hash algorithm used for creating the hash value and used for mask generation.</param>
/// <param name="SaltSize">Size of salt to use.</param>
/// <param name="KeyBlob">RSA private key blob.</param>
/// <param name="KeyBlobStart">Index in the key blob buffer where key begins.</param>
/// <param name="KeyBlobSize">Size of key blob.</param>
/// <param name="Signature">Buffer to store signature.</param>
/// <param name="SignatureStart">Index in the signature buffer where signature begins.</param>
/// <param name="SignatureSize">Size of the signature buffer.</param>
/// <returns>True if signature creation was successful, false otherwise.</returns>
public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] KeyBlob, int KeyBlobStart, int KeyBlobSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize) { 
		// Pulls the modulus and the public and private exponents out of KeyBlob with the two-call
		// DecodePrivateKey pattern, then signs with the component overload. The CRT values in the
		// blob are not used on this path.
		byte[] pm = null, pe = null, pd = null;
		int ml, el, dl;
		bool result;
		result = false;
		ml = 0;
		el = 0;
		dl = 0;
					DecodePrivateKey(KeyBlob, ref pm, ref ml, ref pe, ref el, ref pd, ref dl);
					if ((ml <= 0) || (el <= 0) || (dl <= 0))
						return result;
					pm = new byte[ml];
					pe = new byte[el];
					pd = new byte[dl];
					if (!DecodePrivateKey(KeyBlob, ref pm, ref ml, ref pe, ref el, ref pd, ref dl))
						return result;
					result = SignPSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, pm, 0, ml, pe, 0, el, pd, 0, dl, ref Signature, SignatureStart, ref SignatureSize);
					return result;
}

		/// <summary>
/// Creates an RSAPSS signature for a given hash value.
/// </summary>
/// <param name="HashValue">Hash value.</param>
/// <param name="HashValueStart">Index in the hash value buffer where data begins.</param>
/// <param name="HashValueSize">Size of the hash value.</param>
/// <param name="HashAlgorithm">Hash algorithm used for creating the hash value and used for mask generation.</param>
/// <param name="SaltSize">Size of salt to use.</param>
/// <param name="PublicModulus">RSA public key modulus.</param>
/// <param name="PublicModulusStart">Index in the public key modulus buffer where modulus value begins.</param>
/// <param name="PublicModulusSize">Size of the public key modulus buffer.</param>
/// <param name="PublicExponent">RSA public key exponent.</param>
/// <param name="PublicExponentStart">Index in the public key exponent buffer where exponent value begins.</param>
/// <param name="PublicExponentSize">Size of the public key exponent buffer.</param>
/// <param name="PrivateExponent">RSA private key exponent.</param>
/// <param name="PrivateExponentStart">Index in the private key exponent buffer where exponent value begins.</param>
/// <param name="PrivateExponentSize">Size of the private key exponent buffer.</param>
/// <param name="Signature">Buffer to store signature.</param>
/// <param name="SignatureStart">Index in the signature buffer where signature begins.</param>
/// <param name="SignatureSize">Size of the signature buffer.</param>
/// <returns>True if signature creation was successful, false otherwise.</returns>
public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, byte[] PrivateExponent, int PrivateExponentStart, int PrivateExponentSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize) {
		// Performs EMSA-PSS encoding followed by the RSA signature primitive. The encoded message
		// has emBits = modulus bits - 1, kept in modBits, and (emBits + 7) / 8 bytes: a 1024-bit
		// modulus gives 1023 and 128, and a 1025-bit modulus gives 1024 and 128. EncodePSS fills
		// the message, and SignRSASP1 raises it to the private exponent.
		byte[] encodedMessage;
		byte[] Modulus = null;
		int modBits;
		byte[] pk = null;
		byte[] privexp = null;
		int encodedMessageSize;
		bool result = false;
		SBMath.TLInt tmp;
		SBMath.__Global.LCreate(out tmp);
		// Modulus is a zero-based copy of the slice, because SignRSASP1 takes no start index.
		SBUtils.__Global.SetLength( ref Modulus, PublicModulusSize );
		SBUtils.__Global.Move( PublicModulus as Array, PublicModulusStart, Modulus as Array, 0, PublicModulusSize );
		SBUtils.__Global.PointerToLInt( ref tmp, Modulus, PublicModulusSize);
		modBits = (int)SBMath.__Global.LBitCount(tmp);
		SBMath.__Global.LDestroy( ref tmp );
		if (modBits == 0)
		{
			SignatureSize = 0;
			return result;
		}
		modBits--;
		encodedMessageSize = ((modBits + 7) / 8);
		// A too-small Signature buffer reports encodedMessageSize as the needed size. SignRSASP1
		// repeats the check with the modulus byte length.
		if ((encodedMessageSize <= 0) || (SignatureSize < encodedMessageSize))
		{
			if (encodedMessageSize > 0)
				SignatureSize = encodedMessageSize;
			return result;
		}
		encodedMessage = new byte[encodedMessageSize];
		if ( !EncodePSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, modBits, ref encodedMessage, 0, ref encodedMessageSize) )
			return result;
		// The exponents are also copied into zero-based arrays for SignRSASP1.
		SBUtils.__Global.SetLength( ref pk, PublicExponentSize );
		SBUtils.__Global.Move( PublicExponent as Array, PublicExponentStart, pk as Array, 0, PublicExponentSize );
		SBUtils.__Global.SetLength( ref privexp, PrivateExponentSize );
		SBUtils.__Global.Move( PrivateExponent as Array, PrivateExponentStart, privexp as Array, 0, PrivateExponentSize );

		return SignRSASP1(encodedMessage, encodedMessageSize, Modulus, PublicModulusSize, pk, PublicExponentSize, privexp, PrivateExponentSize, ref Signature, SignatureStart, ref SignatureSize);
}

		/// <summary>
/// Verifies an RSAPSS signature for a given hash value.
/// </summary>
/// <param name="HashValue">Hash value.</param>
/// <param name="HashValueStart">Index in the hash value buffer where data begins.</param>
/// <param name="HashValueSize">Size of the hash value.</param>
/// <param name="HashAlgorithm">Hash algorithm used for creating the hash value and used for mask generation.</param>
/// <param name="SaltSize">Size of salt to use.</param>
/// <param name="PublicModulus">RSA public key modulus.</param>
/// <param name="PublicModulusStart">Index in the public key modulus buffer where modulus value begins.</param>
/// <param name="PublicModulusSize">Size of the public key modulus buffer.</param>
/// <param name="PublicExponent">RSA public key exponent.</param>
/// <param name="PublicExponentStart">Index in the public key exponent buffer where exponent value begins.</param>
/// <param name="PublicExponentSize">Size of the public key exponent buffer.</param>
/// <param name="Signature">Signature to verify.</param>
/// <param name="SignatureStart">Index in the signature buffer where signature begins.</param>
/// <param name="SignatureSize">Size of the signature buffer.</param>
/// <returns>True if signature is valid, false otherwise.</returns>
public static bool VerifyPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, byte[] Signature, int SignatureStart, int SignatureSize) {
		// Recovers the encoded message with the public key and checks it against HashValue,
		// following the numbered PSS verification steps in the comments below. SaltSize must match
		// the salt length used when signing, since the salt's position is computed from it.
		// HashValueSize must equal the digest size of HashAlgorithm.
		bool result = false;
		byte[] dbMask, maskedDB;
		int maskedDBSize, modBits, encodedMessageSize, i;
		byte[] encodedMessage;
		byte[] salt, m_;
		SBHashFunction.TElHashFunction hfunc;
		byte[] hashval;
		SBMath.TLInt Modulus;
							if (!SBHashFunction.TElHashFunction.IsAlgorithmSupported(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null))
								return result;
							if ((SBHashFunction.TElHashFunction.GetDigestSizeBits(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null) / 8) != HashValueSize)
								return result;
							SBMath.__Global.LCreate(out Modulus);
							SBUtils.__Global.PointerToLInt( ref Modulus, PublicModulus, PublicModulusSize );
							modBits = (int)SBMath.__Global.LBitCount(Modulus);
							SBMath.__Global.LDestroy( ref Modulus );
							if (modBits == 0)
								return result;
							// modBits becomes the modulus bit count minus one, and the top-bit
							// checks below clear or test 8 * emLen - modBits bits.
							modBits--;
							encodedMessageSize = PublicModulusSize;
							encodedMessage = new byte[encodedMessageSize];
							// encodedMessageSize goes in as the modulus buffer length and comes
							// back as the number of bytes the exponentiation wrote.
							if ( !VerifyRSAVP1(Signature, SignatureStart, SignatureSize, PublicModulus, PublicModulusStart, PublicModulusSize, PublicExponent, PublicExponentStart, PublicExponentSize, ref encodedMessage, 0, ref encodedMessageSize) )
								return result;
							if (encodedMessageSize < HashValueSize + SaltSize + 2)
								return result;
							// The encoded message must end with the 0xbc trailer byte.
							if (encodedMessage[encodedMessageSize - 1] != 0xbc)
								return result;
							// maskedDB is everything before the hash H and the final 0xbc byte.
							// Despite its name, dbMask holds H itself, the input to MGF1.
							maskedDB = new byte[encodedMessageSize - HashValueSize - 1];
							dbMask = new byte[HashValueSize];
							SBUtils.__Global.Move(encodedMessage as Array, 0, maskedDB as Array, 0, encodedMessageSize - HashValueSize - 1);
							SBUtils.__Global.Move(encodedMessage as Array, encodedMessageSize - HashValueSize - 1, dbMask as Array, 0, HashValueSize);
							// m_ is the mask for maskedDB: MGF1 of H stretched to emLen - hLen - 1
							// bytes.
							m_ = MGF1(dbMask, 0, HashValueSize, encodedMessageSize - HashValueSize - 1, HashAlgorithm);
							//Step 11,12
							//If the leftmost 8emBits - emBits bits of the leftmost
							//octet in maskedDB are not all equal to zero, output
							//"inconsistent" and stop.
							for (i = 0; i <= (8 * encodedMessageSize - modBits) - 1; i++)
							{
								// For each i below 8*emLen - emBits, bit 7 - i of the first byte
								// is tested. With emLen 128 and emBits 1023, only the top bit 0x80
								// must be zero.
								if (((int)maskedDB[0] & (1 << 8 - (i + 1))) != 0)
									return result;
							}
							//Step 13
							//Let DB = maskedDB xor MGF(H, emLen - hLen - 1).
							maskedDBSize = encodedMessageSize - HashValueSize - 2;
							// maskedDBSize is the last index, emLen - hLen - 2, so the inclusive
							// loop covers all emLen - hLen - 1 bytes.
							for (i = 0; i <= maskedDBSize; i++)
							{
								maskedDB[i] = (byte)((int)maskedDB[i] ^ m_[i]);
							}
							//Step 14
							//Set the leftmost 8emLen - emBits bits of the leftmost octet
							//in DB to zero.
							for (i = 0; i <= (8 * encodedMessageSize - modBits) - 1; i++)
							{
								maskedDB[0] &= (byte)~(1 << 8 - (i + 1));
							}
							//Step 15
							//If the emLen - hLen - sLen - 2 leftmost octets of DB are not zero
							//or if the octet at position emLen - hLen - sLen - 1 is not equal
							//to 0x01, output "inconsistent" and stop.
							for (i = 0; i <= ((encodedMessageSize - HashValueSize - SaltSize) - 3); i++)
							{
								// With emLen 128, a 20-byte hash and a 20-byte salt, DB bytes
								// 0..85 must be zero, byte 86 must be 0x01, and the salt sits at
								// 87..106.
								if (maskedDB[i] != 0)
									return result;
							}
							if (maskedDB[(encodedMessageSize - HashValueSize - SaltSize) - 2] != 1)
								return result;
							//Step 16
							salt = new byte[SaltSize];
							// m_ is rebuilt as eight zero bytes, the hash value and the salt, and
							// its digest must equal H.
							m_ = new byte[8 + HashValueSize + SaltSize];
							SBUtils.__Global.Move(maskedDB as Array, (encodedMessageSize - HashValueSize - SaltSize) - 1, salt as Array, 0, SaltSize);
							SBUtils.__Global.FillChar(m_, 8, (byte)(0), 0);
							SBUtils.__Global.Move(HashValue as Array, HashValueStart, m_ as Array, 8, HashValueSize);
							if (SaltSize > 0)
								SBUtils.__Global.Move(salt as Array, 0, m_ as Array, 8 + HashValueSize, SaltSize);
							hfunc = new SBHashFunction.TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
							hfunc.Update(m_, 0, 8 + SaltSize + HashValueSize);
							hashval = hfunc.Finish();
							if (SBUtils.__Global.CompareMem(dbMask, 0, hashval, 0, HashValueSize))
								result = true;
							return result;
}

				/// <summary>
				/// Computes the InBuffer slice raised to the Exponent slice modulo the Modulus
				/// slice and writes the result into OutBuffer from OutStartIndex. OutSize is the
				/// capacity going in and is updated by LIntToPointer. A capacity below ModulusSize
				/// returns false with OutSize set to ModulusSize. The finally destroys the four
				/// numbers even if a step throws. EncryptOAEP, DecryptOAEP and VerifyRSAVP1 all use
				/// this.
				/// </summary>
				public static bool PerformExponentiation(byte[] Modulus, int ModulusStartIndex, int ModulusSize, byte[] Exponent, int ExponentStartIndex, int ExponentSize, byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize) {
					SBMath.TLInt m, e, n, c;
					if (OutSize < ModulusSize)
					{
						OutSize = ModulusSize;
						return false;
					}
					SBMath.__Global.LCreate(out m);
					SBMath.__Global.LCreate(out e);
					SBMath.__Global.LCreate(out n);
					SBMath.__Global.LCreate(out c);
					try
					{
						SBUtils.__Global.PointerToLInt(ref m, InBuffer, InStartIndex, InSize);
						SBUtils.__Global.PointerToLInt(ref e, Exponent, ExponentStartIndex, ExponentSize);
						SBUtils.__Global.PointerToLInt(ref n, Modulus, ModulusStartIndex, ModulusSize);
						SBMath.__Global.LMModPower(m, e, n, ref c, null, null, false);

						SBUtils.__Global.LIntToPointer(c, ref OutBuffer, OutStartIndex, ref OutSize);
					}
					finally
					{
						SBMath.__Global.LDestroy( ref m );
						SBMath.__Global.LDestroy( ref e );
						SBMath.__Global.LDestroy( ref n );
						SBMath.__Global.LDestroy( ref c );
					}
					return true;
				}

				/// <summary>
				/// Blob-based counterpart of the method above. It decodes all nine fields with the
				/// two-call DecodePrivateKey pattern, then computes the input's power by CRT from
				/// P, Q, the two CRT exponents and the coefficient. OutSize must reach the stored
				/// modulus length, and a failed decode returns false.
				/// </summary>
				public static bool PerformExponentiation(byte[] Blob, int BlobStartIndex, int BlobSize, byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize) {
					byte[] modulus = null, publicExponent = null, privateExponent = null, prime1 = null, prime2 = null, exponent1 = null, exponent2 = null, coefficient = null;
					int modulusSize, publicExponentSize, privateExponentSize, prime1Size, prime2Size, exponent1Size, exponent2Size, coefficientSize;
					SBMath.TLInt N, D, P, Q, Dp, Dq, Qinv, M1, M2, Data, temp, H;
					int outLen;
					byte[] output, modulusCopy;
					int modLen;
					bool result = false;
					modulusSize = 0;
					publicExponentSize = 0;
					privateExponentSize = 0;
					prime1Size = 0;
					prime2Size = 0;
					exponent1Size = 0;
					exponent2Size = 0;
					coefficientSize = 0;
					DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref modulus, ref modulusSize, ref publicExponent, ref publicExponentSize, ref privateExponent, ref privateExponentSize, ref prime1, ref prime1Size, ref prime2, ref prime2Size, ref exponent1, ref exponent1Size, ref exponent2, ref exponent2Size, ref coefficient, ref coefficientSize);
					// All eight fields after the version must be non-empty, or the blob is
					// rejected.
					if ((modulusSize <= 0) || (publicExponentSize <= 0) || (privateExponentSize <= 0) || (prime1Size <= 0) || (prime2Size <= 0) || (exponent1Size <= 0) || (exponent2Size <= 0) || (coefficientSize <= 0))
						return result;
					if (OutSize < modulusSize)
					{
						OutSize = modulusSize;
						return result;
					}
					SBUtils.__Global.SetLength(ref modulus, modulusSize);
					SBUtils.__Global.SetLength(ref publicExponent, publicExponentSize);
					SBUtils.__Global.SetLength(ref privateExponent, privateExponentSize);
					SBUtils.__Global.SetLength(ref prime1, prime1Size);
					SBUtils.__Global.SetLength(ref prime2, prime2Size);
					SBUtils.__Global.SetLength(ref exponent1, exponent1Size);
					SBUtils.__Global.SetLength(ref exponent2, exponent2Size);
					SBUtils.__Global.SetLength(ref coefficient, coefficientSize);
					// The second decode copies the values now that each array has its reported
					// size.
					if (DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref modulus, ref modulusSize, ref publicExponent, ref publicExponentSize, ref privateExponent, ref privateExponentSize, ref prime1, ref prime1Size, ref prime2, ref prime2Size, ref exponent1, ref exponent1Size, ref exponent2, ref exponent2Size, ref coefficient, ref coefficientSize))
					{
						SBMath.__Global.LCreate(out N);
						SBMath.__Global.LCreate(out D);
						SBMath.__Global.LCreate(out P);
						SBMath.__Global.LCreate(out Q);
						SBMath.__Global.LCreate(out Dp);
						SBMath.__Global.LCreate(out Dq);
						SBMath.__Global.LCreate(out Qinv);
						SBMath.__Global.LCreate(out M1);
						SBMath.__Global.LCreate(out M2);
						SBMath.__Global.LCreate(out Data);
						SBMath.__Global.LCreate(out temp);
						SBMath.__Global.LCreate(out H);
						// modulusCopy keeps the stored modulus length, leading zero included, for
						// trimming after the numbers are destroyed.
						modulusCopy = SBUtils.__Global.CloneBuffer(modulus, 0, modulusSize);
						SBUtils.__Global.PointerToLInt(ref N, modulus, modulusSize);
						SBUtils.__Global.PointerToLInt(ref D, privateExponent, privateExponentSize);
						SBUtils.__Global.PointerToLInt(ref P, prime1, prime1Size);
						SBUtils.__Global.PointerToLInt(ref Q, prime2, prime2Size);
						SBUtils.__Global.PointerToLInt(ref Dp, exponent1, exponent1Size);
						SBUtils.__Global.PointerToLInt(ref Dq, exponent2, exponent2Size);
						SBUtils.__Global.PointerToLInt(ref Qinv, coefficient, coefficientSize);
						SBUtils.__Global.PointerToLInt(ref Data, InBuffer, InStartIndex, InSize);
						// This is the same recombination as in the blob Sign and Decrypt: H is M1
						// - M2 made non-negative modulo P, and the result is M2 + Q * (H * Qinv
						// mod P), with Dq reused as scratch.
						SBMath.__Global.LMModPower(Data, Dp, P, ref M1, null, null, false);
						SBMath.__Global.LMModPower(Data, Dq, Q, ref M2, null, null, false);
						if (SBMath.__Global.LGreater(M1, M2))
						{
							SBMath.__Global.LSub(M1, M2, ref H);
						}
						else
						{
							SBMath.__Global.LSub(M2, M1, ref temp);
							if (SBMath.__Global.LGreater(P, temp))
							{
								SBMath.__Global.LSub(P, temp, ref H);
							}
							else
							{
								SBMath.__Global.LModEx(temp, P, ref H);
								SBMath.__Global.LSub(P, H, ref temp);
								SBMath.__Global.LCopy(ref H, temp);
							}
						}
						SBMath.__Global.LMult(H, Qinv, ref temp);
						SBMath.__Global.LModEx(temp, P, ref H);
						SBMath.__Global.LMult(H, Q, ref Dq);
						SBMath.__Global.LAdd(M2, Dq, ref temp);
						outLen = temp.Length * 4;
						output = new byte[outLen];
						SBUtils.__Global.LIntToPointer(temp, ref output, ref outLen);
						SBMath.__Global.LDestroy(ref N);
						SBMath.__Global.LDestroy(ref D);
						SBMath.__Global.LDestroy(ref P);
						SBMath.__Global.LDestroy(ref Q);
						SBMath.__Global.LDestroy(ref Dp);
						SBMath.__Global.LDestroy(ref Dq);
						SBMath.__Global.LDestroy(ref Qinv);
						SBMath.__Global.LDestroy(ref M1);
						SBMath.__Global.LDestroy(ref M2);
						SBMath.__Global.LDestroy(ref Data);
						SBMath.__Global.LDestroy(ref temp);
						SBMath.__Global.LDestroy(ref H);
						SBUtils.__Global.SetLength(ref output, outLen);
						modLen = modulusCopy == null ? 0 : modulusCopy.Length;
						// A result longer than the stored modulus keeps its trailing modLen bytes,
						// and a shorter one is copied as it is. OutSize is therefore the smaller
						// of the two lengths, and the bytes start at OutStartIndex with no zero
						// padding in front.
						if (outLen > modLen)
						{
							SBUtils.__Global.Move(output as Array, outLen - modLen, output as Array, 0, modLen);
							SBUtils.__Global.SetLength(ref output, modLen);
						}
						OutSize = Math.Min(output == null ? 0 : output.Length, modLen);
						SBUtils.__Global.Move(output as Array, 0, OutBuffer as Array, OutStartIndex, OutSize);
						result = true;
					}
					else
						result = false;
					return result;
				}

		/// <summary>
/// Performs RSASP1 (RSA signer primitive) on given data.
/// </summary>
internal static bool SignRSASP1(byte[] EMessage, int EMessageSize, byte[] N, int NSize, byte[] E, int ESize, byte[] D, int DSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize) {
		// Raises an encoded message to D modulo N and writes the signature right-aligned into size
		// bytes of Signature, where size is the modulus bit count rounded up to bytes. It fails
		// when SignatureSize is below size or the message is not smaller than the modulus.
		byte[] buf;
		int n = 0, size;
		SBMath.TLInt Modulus, M, Expon, S;
		bool result = false;
		SBMath.__Global.LCreate(out Modulus);
		SBUtils.__Global.PointerToLInt( ref Modulus, N, NSize );
		// size is the modulus bit count rounded up to whole bytes: 1024 bits gives 128, and 1025
		// bits gives 129.
		size = (int)((SBMath.__Global.LBitCount(Modulus) + 7) / 8);
		if (SignatureSize < size)
		{
			SignatureSize = size;
			SBMath.__Global.LDestroy( ref Modulus );
			return result;
		}
		SBMath.__Global.LCreate(out M);
		SBMath.__Global.LCreate(out Expon);
		SBMath.__Global.LCreate(out S);
		try
		{
			SBUtils.__Global.PointerToLInt(ref M, EMessage, EMessageSize);
			// The message must be strictly less than the modulus; otherwise result stays false and
			// the finally still destroys the numbers.
			if (SBMath.__Global.LGreater(Modulus, M))
			{
				SBUtils.__Global.PointerToLInt(ref Expon, D, DSize);
				SBMath.__Global.LModPower(M, Expon, Modulus, ref S);
				buf = new byte[S.Length * 4];
				n = buf.Length;
				SBUtils.__Global.LIntToPointer(S, ref buf, ref n);
				// The size bytes at SignatureStart are cleared, then the n converted bytes are
				// right-aligned. With size 128 and n 127 they go to offset 1 behind one zero byte;
				// with n 132 only the last 128 bytes are kept.
				Array.Clear(Signature, SignatureStart, size);
				SBUtils.__Global.Move(buf as Array, Math.Max(n - size, 0), Signature as Array, SignatureStart + Math.Max(size - n, 0), Math.Min(n, size));
				SignatureSize = size;
				result = true;
			}
		}
		finally
		{
			SBMath.__Global.LDestroy( ref Modulus );
			SBMath.__Global.LDestroy( ref M );
			SBMath.__Global.LDestroy( ref Expon );
			SBMath.__Global.LDestroy( ref S );
		}
		return result;
}

		/// <summary>
/// Performs RSAVP1 (RSA verification primitive) on given data.
/// </summary>
/// <param name="Signature">Signature to verify.</param>
/// <param name="SignatureStart">Index in the signature buffer where signature begins.</param>
/// <param name="SignatureSize">Size of the signature buffer.</param>
/// <param name="PublicModulus">RSA public key modulus.</param>
/// <param name="PublicModulusStart">Index in the public key modulus buffer where modulus value begins.</param>
/// <param name="PublicModulusSize">Size of the public key modulus buffer.</param>
/// <param name="PublicExponent">RSA public key exponent.</param>
/// <param name="PublicExponentStart">Index in the public key exponent buffer where exponent value begins.</param>
/// <param name="PublicExponentSize">Size of the public key exponent buffer.</param>
/// <param name="EMessage">Buffer to store result data.</param>
/// <param name="EMessageStart">Index in the result buffer where result begins.</param>
/// <param name="EMessageSize">Size of the result buffer.</param>
/// <returns>True if RSAVP1 was successful, false otherwise.</returns>
internal static bool VerifyRSAVP1(byte[] Signature, int SignatureStart, int SignatureSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, ref byte[] EMessage, int EMessageStart, ref int EMessageSize) {
		// Checks that EMessage can hold PublicModulusSize bytes, reporting that size otherwise,
		// and passes the signature slice with the public exponent to PerformExponentiation.
		bool result = false;
		if (EMessageSize < PublicModulusSize)
		{
			EMessageSize = PublicModulusSize;
			return result;
		}
		return PerformExponentiation(PublicModulus, PublicModulusStart, PublicModulusSize, PublicExponent, PublicExponentStart, PublicExponentSize, Signature, SignatureStart, SignatureSize, EMessage, EMessageStart, ref EMessageSize);
}

		/// <summary>
/// Performs EMPSS encoding for a given hash value.
/// </summary>
/// <param name="HashValue">Hash value to encode.</param>
/// <param name="HashValueStart">Index in the hash value buffer where data begins.</param>
/// <param name="HashValueLen">Length of the hash value.</param>
/// <param name="HashAlgorithm">Hash algorithm used for creating the hash value and used for mask generation.</param>
/// <param name="SaltLen">Length of salt to use.</param>
/// <param name="mBits">Maximal bit length of the encoded message.</param>
/// <param name="EMessage">Buffer to store result data.</param>
/// <param name="EMessageStart">Index in the result buffer where result begins.</param>
/// <param name="EMessageLen">Buffer to save sizeof result.</param>
/// <returns>True if operation was successful, false otherwise.</returns>
internal static bool EncodePSS(byte[] HashValue, int HashValueStart, int HashValueLen, int HashAlgorithm, int SaltLen, int mBits, ref byte[] EMessage, int EMessageStart, ref int EMessageLen) {
		// Builds an EMSA-PSS encoded message of (mBits + 7) / 8 bytes. It draws a random salt of
		// SaltLen bytes, hashes eight zero bytes, the hash value and the salt into H, and forms DB
		// from zeros, 0x01 and the salt masked with MGF1 of H. The top 8*emLen - mBits bits of DB
		// are cleared, and the output is DB, H and the 0xbc trailer. The salt is drawn before the
		// size checks, so every call uses a new one.
		int hashBits, emlen, i;
		byte[] M, db, m_, salt;
		SBHashFunction.TElHashFunction hfunc;
		byte[] hashresult;
		bool result = false;
		if ( !SBHashFunction.TElHashFunction.IsAlgorithmSupported(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null) )
			return result;
		salt = new byte[SaltLen];
		if (SaltLen > 0)
			SBRandom.__Global.SBRndGenerate(ref salt, SaltLen);
		// emlen is mBits rounded up to bytes; an EMessageLen below it gets emlen reported back.
		emlen = (mBits + 7) / 8;
		if (emlen > EMessageLen)
		{
			EMessageLen = emlen;
			return result;
		}
		// The hash value, the salt, and the 0x01 and 0xbc bytes must all fit, so with a 20-byte
		// hash and a 20-byte salt emlen must be at least 42.
		if (HashValueLen + SaltLen + 2 > emlen)
			return result;
		M = new byte[8 + SaltLen + HashValueLen];
		SBUtils.__Global.FillChar(M, 8, (byte)(0), 0);
		SBUtils.__Global.Move(HashValue as Array, HashValueStart, M as Array, 8, HashValueLen);
		if (SaltLen > 0)
			SBUtils.__Global.Move(salt as Array, 0, M as Array, 8 + HashValueLen, SaltLen);
		// hashBits holds the digest length in bytes, because the bit count is divided by 8.
		hashBits = SBHashFunction.TElHashFunction.GetDigestSizeBits(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null) / 8;
		hfunc = new SBHashFunction.TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
		hfunc.Update(M, 0, M == null ? 0 : M.Length);
		hashresult = hfunc.Finish();
		db = new byte[emlen - hashBits - 1];
		m_ = new byte[emlen - hashBits - 1];
		// With emlen 128, a 20-byte digest and a 20-byte salt, DB is 107 bytes: zeros at 0..85,
		// 0x01 at 86 and the salt at 87..106. H then goes to 107..126 and 0xbc to 127.
		SBUtils.__Global.FillChar(db, emlen - SaltLen - hashBits - 2, (byte)(0), 0);
		db[emlen - SaltLen - hashBits - 2] = 0x01;
		SBUtils.__Global.Move(salt as Array, 0, db as Array, emlen - SaltLen - hashBits - 1, SaltLen);
		m_ = MGF1(hashresult, 0, hashresult == null ? 0 : hashresult.Length, emlen - hashBits - 1, HashAlgorithm);
		for (i = 0; i <= (emlen - hashBits - 2); i++)
		{
			db[i] = (byte)((int)(db[i] ^ m_[i]));
		}
		// Each i clears bit 7 - i of the first byte. With mBits 1023 and emlen 128 only 0x80 is
		// cleared, which keeps the message below the modulus as SignRSASP1 requires.
		for (i = 0; i <= (8 * emlen - mBits) - 1; i++)
		{
			db[0] &= (byte)((byte)~(1 << 8 - (i + 1)));
		}
		SBUtils.__Global.Move(db as Array, 0, EMessage as Array, 0, emlen - hashBits - 1);
		SBUtils.__Global.Move(hashresult as Array, 0, EMessage as Array, emlen - hashBits - 1, hashBits);
		EMessage[emlen - 1] = 0xbc;
		return true;
}

		/// <summary>
/// Performs MGF1 mask generation.
/// </summary>
/// <param name="InBuffer">Input data buffer.</param>
/// <param name="StartIndex">Index in the input buffer from which data begins.</param>
/// <param name="Count">Number of bytes to take out of the buffer starting at specified index.</param>
/// <param name="Needed">Size of mask to generate.</param>
/// <param name="HashAlg">Hash algorithm selector.</param>
/// <returns>Generated data mask buffer.</returns>
internal static byte[] MGF1(byte[] InBuffer, int StartIndex, int Count, int Needed, int HashAlg) {
		// Stretches the Count input bytes into Needed mask bytes by hashing the input followed by
		// a four-byte big-endian counter (0, 1, 2 and so on) and concatenating the digests. Needed
		// 107 with a 20-byte digest takes six rounds, 120 bytes, cut to 107. An unknown algorithm
		// or a Needed of 0 yields EmptyBuffer.
		byte[] output;
		int hlen, i, size;
		byte[] buf, c;
		SBHashFunction.TElHashFunction hfunc;
		output = SBUtils.__Global.EmptyBuffer;
		c = SBUtils.__Global.EmptyBuffer;
		hlen = SBHashFunction.TElHashFunction.GetDigestSizeBits(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
		if ((hlen == -1) || (Needed == 0))
		{
			return output;
		}
		hlen = hlen >> 3;
		// buf holds a copy of the input with four spare bytes for the counter, which are rewritten
		// each round.
		buf = new byte[Count + 4];
		SBUtils.__Global.Move(InBuffer as Array, StartIndex, buf as Array, 0, Count);
		i = 0;
		hfunc = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
		while ((output == null ? 0 : output.Length) < Needed)
		{
			buf[Count] = (byte)(i >> 24);
			buf[Count + 1] = (byte)((i >> 16) & 0xFF);
			buf[Count + 2] = (byte)((i >> 8) & 0xFF);
			buf[Count + 3] = (byte)(i & 0xFF);
			// Reset lets one hash object serve every round.
			hfunc.Reset();
			hfunc.Update(buf, 0, Count + 4);
			c = hfunc.Finish();
			size = output == null ? 0 : output.Length;
			SBUtils.__Global.SetLength(ref output, size + hlen);
			SBUtils.__Global.Move(c as Array, 0, output as Array, size, hlen);
			i++;
		}
		object __tmphfunc = hfunc;
		SBUtils.__Global.FreeAndNil(ref __tmphfunc);
		hfunc = __tmphfunc as SBHashFunction.TElHashFunction;
		// The last digest is cut so the mask is exactly Needed bytes.
		SBUtils.__Global.SetLength(ref output, Needed);
		return output;
}

		/// <summary>
/// Converts string of bytes to an actual signed byte array.
/// </summary>
/// <param name="Buffer">The string to convert.</param>
/// <returns>Buffer of signed bytes (usually used for encoding RSA value).</returns>
internal static byte[] FormatIntegerValue(byte[] Buffer) {
		// Prepares INTEGER content for EncodePublicKey. An empty or null buffer becomes one zero
		// byte, and a buffer whose first byte has the top bit set gets 0x00 prepended so it reads
		// as positive; for example 0x80 0x01 becomes 0x00 0x80 0x01. Any other buffer is copied
		// unchanged.
		byte[] result = null;
		if ((Buffer == null ? 0 : Buffer.Length) == 0)
			result = SBUtils.__Global.BytesOfString("\x0");
		else if (Buffer[0] >= 0x80)
		{
			SBUtils.__Global.SetLength(ref result, (Buffer == null ? 0 : Buffer.Length) + 1);
			SBUtils.__Global.Move(Buffer as Array, 0, result as Array, 1, Buffer == null ? 0 : Buffer.Length);
			result[0] = (byte)(0x00);
		}
		else
		{
			SBUtils.__Global.SetLength(ref result, Buffer == null ? 0 : Buffer.Length);
			SBUtils.__Global.Move(Buffer as Array, 0, result as Array, 0, Buffer == null ? 0 : Buffer.Length);
		}
		return result;
}

		/// <summary>
		/// Content of the version INTEGER in blobs from the blob-producing Generate: a single zero
		/// byte, shared by every such blob.
		/// </summary>
		private static readonly byte[] ZeroVersion = new byte[]{(byte)(0x0)};
}
}
