/*
 * Helpers of TElSSHKey that turn key files into key fields and key fields back into file bytes and
 * text. On the reading side, ReadLines joins text lines and DecryptBlobAES decrypts a buffer in
 * place. ParsePrivateKeyParams then reads length-prefixed private values and, together with public
 * values already held in the RSA or DSS fields, builds FKeyBlob. On the writing side, the Encode
 * and Append helpers build length-prefixed fields, EncodeBase64Lines wraps text, and UpdateHeaders
 * syncs FHeaders with FSubject and FComment. GetSSH1PublicKey writes a one-line public key, and
 * EncodeSSH1PrivateKey, which needs FKeyBlob to be filled first, writes an optionally encrypted
 * private key blob.
 */
namespace SBSSHKeyStorage {
	using System;
	using SBUtils;

	#region Public class TElSSHKey

	public partial class TElSSHKey : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Joins the contents of Lines lines starting at Index into Res, without their line
		/// endings, and returns how many bytes of Buf were used, endings included. Res is emptied
		/// first, so earlier contents are lost. For example, "ab\ncd\n" with Lines = 2 gives Res
		/// "abcd" and returns 6.
		/// </summary>
		private int ReadLines(byte[] Buf, int Index, int Size, int Lines, ref byte[] Res)
		{
			int i = 0;
			int v = 0;
			bool EOLOnly = false;
			int savedSize = Size;
			SBUtils.__Global.SetLength(ref Res, 0);

			for (int Line = 1; Line <= Lines; Line++)
			{
				// GetLine gives the length of the current line up to its ending; SkipEOL then
				// moves Index and Size past that ending so the next pass starts on the next line.
				v = __Global.GetLine(Buf, Index, Size, ref EOLOnly);
				i = (Res == null) ? 0 : Res.Length;
				SBUtils.__Global.SetLength(ref Res, i + v);
				SBUtils.__Global.SBMove(Buf, Index, Res, i, v);
				Index += v;
				Size -= v;
				__Global.SkipEOL(Buf, ref Index, ref Size);
			}

			return savedSize - Size;
		}

		private bool DecryptBlobAES(byte[] Blob, int Index, int Size, byte[] KeyStr)
		{
			// With padding off, the cipher works only on whole 16-byte blocks. A Size of 48 is
			// decrypted, while 50 returns false and leaves Blob untouched.
			if (Size % 16 > 0)
				return false;

			SBSymmetricCrypto.TElAESSymmetricCrypto Obj = new SBSymmetricCrypto.TElAESSymmetricCrypto(28679, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
			Obj.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
			SBSymmetricCrypto.TElSymmetricKeyMaterial Mat = new SBSymmetricCrypto.TElSymmetricKeyMaterial(null);
			try
			{
				Mat.Key = KeyStr;
				// CBC with an all-zero IV, so the first block is decrypted against zeros.
				Mat.IV = SBUtils.__Global.ZeroArray(16);
				Obj.KeyMaterial = Mat;
				int i = Size;
				byte[] Key = null;
				// The ciphertext is copied to a separate buffer because the decrypt call writes
				// its output back into Blob at the same Index.
				SBUtils.__Global.SetLength(ref Key, Size);
				SBUtils.__Global.SBMove(Blob, Index, Key, 0, Size);
				Obj.Decrypt(Key, 0, Size, ref Blob, Index, ref i);
				SBUtils.__Global.ReleaseArray(ref Key);
			}
			finally
			{
				object __temp = Obj;
				SBUtils.__Global.FreeAndNil(ref __temp);
				Obj = (SBSymmetricCrypto.TElAESSymmetricCrypto)__temp;
				__temp = Mat;
				SBUtils.__Global.FreeAndNil(ref __temp);
				Mat = (SBSymmetricCrypto.TElSymmetricKeyMaterial)__temp;
			}
			return true;
		}

		private bool ParsePrivateKeyParams(byte[] Blob, int Index, int Size)
		{
			byte[] Tmp1 = null;
			byte[] Tmp2 = null;
			byte[] Tmp3 = null;
			bool Result = false;

			// FAlgorithm 0 takes the RSA path and 1 the DSS path; any other value returns false
			// without reading Blob.
			if (this.FAlgorithm == 0)
			{
				try
				{
					// RSA
					this.FRSAPrivateExponent = SBSSHUtils.__Global.ReadBuffer(Blob, Index, Size);
					// Each value read by ReadBuffer takes 4 bytes of length prefix plus its own
					// bytes, so Index moves past both before the next read.
					Index += 4 + ((this.FRSAPrivateExponent == null) ? 0 : this.FRSAPrivateExponent.Length);
					Tmp1 = SBSSHUtils.__Global.ReadBuffer(Blob, Index, Size);
					Index += 4 + ((Tmp1 == null) ? 0 : Tmp1.Length);
					Tmp2 = SBSSHUtils.__Global.ReadBuffer(Blob, Index, Size);
					Index += 4 + ((Tmp2 == null) ? 0 : Tmp2.Length);
					Tmp3 = SBSSHUtils.__Global.ReadBuffer(Blob, Index, Size);
					this.TrimParams();
					try
					{
						// The public modulus and exponent must already be set, because they are
						// combined with the private exponent and the three values just read into a
						// PKCS RSA blob.
						this.FKeyBlob = __Global.BuildPKCSRSABlob(this.FRSAPublicModulus, this.FRSAPublicExponent, this.FRSAPrivateExponent, 
							Tmp1, Tmp2, Tmp3, false);
						// Success depends only on the built blob being non-empty.
						if (((this.FKeyBlob == null) ? 0 : this.FKeyBlob.Length) > 0)
							Result = true;
					}
					finally
					{
						SBUtils.__Global.ReleaseArray(ref Tmp1);
						SBUtils.__Global.ReleaseArray(ref Tmp2);
						SBUtils.__Global.ReleaseArray(ref Tmp3);
					}
				}
				catch (Exception Ex)
				{
					// An exception is rethrown only when DefaultExceptionHandler returns true;
					// otherwise the method returns false.
					if (SBUtils.__Global.DefaultExceptionHandler(Ex))
						throw;
				}
			}
			else if (this.FAlgorithm == 1)
			{
				try
				{
					// DSS
					this.FDSSX = SBSSHUtils.__Global.ReadBuffer(Blob, Index, Size);
					this.TrimParams();
					// P, Q, G and Y must already be held, because only X is read from Blob before
					// the DSS blob is built.
					this.FKeyBlob = __Global.BuildPKCSDSSBlob(this.FDSSP, this.FDSSQ, this.FDSSG, this.FDSSY, this.FDSSX);
					if (((this.FKeyBlob == null) ? 0 : this.FKeyBlob.Length) > 0)
						Result = true;
				}
				catch (Exception Ex)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(Ex))
						throw;
				}
			}
			return Result;
		}

		private byte[] EncodeMPInt(byte[] Buf)
		{
			byte[] Tmp = null;
			byte[] Ptr = null;
			// Buf must be non-empty because Buf[0] is read. A zero byte is put in front whenever
			// the first byte has its high bit set, e.g. 80 01 becomes 00 00 00 03 00 80 01.
			if ((Buf[0] & 0x80) != 0)
			{
				SBUtils.__Global.SetLength(ref Ptr, ((Buf == null) ? 0 : Buf.Length) + 1);
				Ptr[0] = 0;
				SBUtils.__Global.SBMove(Buf, 0, Ptr, 1, (Buf == null) ? 0 : Buf.Length);
			}
			else
			{
				// The value is copied unchanged when its high bit is clear, for example 01 7F gets
				// only a length prefix of 2.
				Ptr = SBStrUtils.__Global.SBCopy(Buf);
			}
			Tmp = SBUtils.__Global.GetBytes32((uint)((Ptr == null) ? 0 : Ptr.Length));
			byte[] Result = SBUtils.__Global.SBConcatArrays(Tmp, Ptr);
			SBUtils.__Global.ReleaseArrays(ref Tmp, ref Ptr);
			return Result;
		}

		private byte[] EncodeString(byte[] Buf)
		{
			// A null Buf gives just a zero length prefix.
			byte[] Tmp = SBUtils.__Global.GetBytes32((uint)((Buf == null) ? 0 : Buf.Length));
			byte[] Result = SBUtils.__Global.SBConcatArrays(Tmp, Buf);
			SBUtils.__Global.ReleaseArray(ref Tmp);
			return Result;
		}

		private byte[] EncodeStrings(byte[] B1, byte[] B2, byte[] B3)
		{
			// One length prefix covers all three buffers together. With lengths 2, 3 and 4, a
			// single prefix of 9 is followed by the 9 joined bytes.
			byte[] Tmp1 = SBUtils.__Global.GetBytes32((uint)(((B1 == null) ? 0 : B1.Length) + ((B2 == null) ? 0 : B2.Length) + ((B3 == null) ? 0 : B3.Length)));
			byte[] Tmp2 = SBUtils.__Global.SBConcatArrays(B1, B2, B3);
			byte[] Result = SBUtils.__Global.SBConcatArrays(Tmp1, Tmp2);
			SBUtils.__Global.ReleaseArrays(ref Tmp1, ref Tmp2);
			return Result;
		}

		private byte[] EncodeUTF8String(string S)
		{
			byte[] Tmp = SBStrUtils.__Global.StrToUTF8(S);
			byte[] __Result = this.EncodeString(Tmp);
			SBUtils.__Global.ReleaseArray(ref Tmp);
			return __Result;
		}

		private void AppendBuffer(ref byte[] Res, byte[] Buf)
		{
			// The previous Res array goes to ReleaseArray after the joined array replaces it, so
			// other references to the old array should not be used afterward.
			byte[] Tmp = Res;

			Res = SBUtils.__Global.SBConcatArrays(Tmp, Buf);
			SBUtils.__Global.ReleaseArray(ref Tmp);
		}

		private void AppendBuffers(ref byte[] Res, byte[] Buf1, byte[] Buf2)
		{
			byte[] Tmp = Res;
			Res = SBUtils.__Global.SBConcatArrays(Tmp, Buf1, Buf2);
			SBUtils.__Global.ReleaseArray(ref Tmp);
		}

		private string EncodeBase64Lines(byte[] Buf)
		{
			string S = null;
			string Tmp = SBStrUtils.__Global.EmptyString;
			S = SBEncoding.__Global.Base64EncodeArray(Buf, false);
			int Len = (S == null) ? 0 : S.Length;
			for (int i = 1; i <= Len; i++)
			{
				Tmp = Tmp + new string(S[i - 1], 1);
				// A newline follows every 70th character. A 100-character string gets one newline
				// after 70 and a final one added below. A 140-character string ends on a newline
				// already, so none is added.
				if (i % 70 == 0)
					Tmp = Tmp + "\n";
			}
			// This makes sure the text always ends with exactly one newline.
			if (Tmp[((Tmp == null) ? 0 : Tmp.Length) - 1] != '\n')
				Tmp = Tmp + "\n";

			return Tmp;
		}

		/// <summary>
		/// Writes the public key as one text line: modulus bit count, public exponent and modulus
		/// in decimal, and the comment, separated by spaces and ended by a newline.
		/// </summary>
		private int GetSSH1PublicKey(ref int Size, byte[] Buffer)
		{
			byte[] St1 = null;
			byte[] St2 = null;
			int Result = 0;

			try
			{
				SBMath.TLInt a=null, p=null, ad=null, r=null;
				SBMath.__Global.LCreate(out a);
				SBMath.__Global.LCreate(out p);
				SBMath.__Global.LCreate(out ad);
				SBMath.__Global.LCreate(out r);
				try
				{
					SBUtils.__Global.PointerToLInt(ref a, this.FRSAPublicExponent, ((this.FRSAPublicExponent == null) ? 0 : this.FRSAPublicExponent.Length));
					SBUtils.__Global.PointerToLInt(ref p, this.FRSAPublicModulus, ((this.FRSAPublicModulus == null) ? 0 : this.FRSAPublicModulus.Length));
					int L = (int)SBMath.__Global.LBitCount(p);
					// The decimal digits of the bit count are written into St1 from lowest to
					// highest and then reversed into St2. A 1024-bit modulus gives St1 "4201" and
					// St2 "1024 ".
					SBUtils.__Global.SetLength(ref St1, 8);
					SBUtils.__Global.SetLength(ref St2, 8);
					int i = 0;
					while (L > 0)
					{
						St1[i] = (byte)(L % 10 + 48);
						L /= 10;
						i += 1;
					}
					int k = i;
					St2[k] = 32;
					int j = k - 1;
					for (i = 0; i <= j; i++)
						St2[i] = St1[(k - 1) - i];
					k += 1;
					L = (int)SBMath.__Global.LBitCount(a);
					// An L-bit number needs at most (L + 2) / 3 decimal digits, because each digit
					// holds more than 3 bits.
					SBUtils.__Global.SetLength(ref St1, (L + 2) / 3);
					SBUtils.__Global.SetLength(ref St2, ((L + 2) / 3) + k + 1);
					i = 0;
					while (!SBMath.__Global.LNull(a))
					{
						// Each division by 10 yields the next lowest decimal digit in r. The
						// quotient replaces the number until it reaches zero.
						SBMath.__Global.LDivSh(a, 10u, ad, r);
						St1[i] = (byte)(r.Digits[0] + 48u);
						SBMath.__Global.LCopy(ref a, ad);
						i += 1;
					}
					int m = i;
					j = m - 1;
					for (i = 0; i <= j; i++)
						St2[k + i] = St1[(m - 1) - i];
					St2[k + m] = 32;
					k += m + 1;
					L = (int)SBMath.__Global.LBitCount(p);
					SBUtils.__Global.SetLength(ref St1, (L + 2) / 3);
					SBUtils.__Global.SetLength(ref St2, ((L + 2) / 3) + k);
					i = 0;
					while (!SBMath.__Global.LNull(p))
					{
						SBMath.__Global.LDivSh(p, 10u, ad, r);
						St1[i] = (byte)(r.Digits[0] + 48u);
						SBMath.__Global.LCopy(ref p, ad);
						i += 1;
					}
					m = i;
					j = m - 1;
					for (i = 0; i <= j; i++)
						St2[k + i] = St1[(m - 1) - i];
					St2[k + m] = 32;
					k += m + 1;

					St1 = SBUtils.__Global.CloneArray(this.FComment);
					m = ((St1 == null) ? 0 : St1.Length) + 1;
					SBUtils.__Global.SetLength(ref St2, k + m);
					SBUtils.__Global.SBMove(St1, 0, St2, k, m - 1);
					St2[k + m - 1] = 10;
					// If Buffer is too small, Size is set to the length needed and nothing is
					// copied.
					if (Size < k + m)
					{
						Size = k + m;
						return 3335;
					}
					Size = k + m;
					SBUtils.__Global.SBMove(St2, 0, Buffer, 0, Size);

					return 0;
				}
				finally
				{
					SBMath.__Global.LDestroy(ref a);
					SBMath.__Global.LDestroy(ref p);
					SBMath.__Global.LDestroy(ref ad);
					SBMath.__Global.LDestroy(ref r);
					SBUtils.__Global.ReleaseArray(ref St2);
					SBUtils.__Global.ReleaseArray(ref St1);
				}

			}
			catch (Exception Ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(Ex))
					throw;
				// This value is reached only when an exception is swallowed rather than rethrown.
				Result = 3334;
			}

			return Result;
		}

		private void UpdateHeaders()
		{
			byte[] Tmp = null;
			bool FH = false;
			bool HC = false;
			// Both prefixes are 9 characters long, so the value is taken from byte 9 of the line's
			// UTF-8 form and compared with the stored bytes.
			for (int i = 0; i <= this.FHeaders.Count - 1; i++)
			{
				if (SBStrUtils.__Global.StringStartsWith(this.FHeaders.get_Strings(i), "Subject: "))
				{
					byte[] T = SBStrUtils.__Global.StrToUTF8(this.FHeaders.get_Strings(i));
					int Tag = (T == null) ? 0 : T.Length;
					SBUtils.__Global.SetLength(ref Tmp, Tag - 9);
					SBUtils.__Global.SBMove(SBStrUtils.__Global.StrToUTF8(this.FHeaders.get_Strings(i)), 9, Tmp, 0, ((Tmp == null) ? 0 : Tmp.Length));
					if ((Tmp == null ? 0 : Tmp.Length) != (this.FSubject == null ? 0 : this.FSubject.Length)
						|| !SBUtils.__Global.CompareMem(Tmp, 0, this.FSubject, 0, ((Tmp == null) ? 0 : Tmp.Length)))
						this.FHeaders.set_Strings(i, "Subject: " + SBStrUtils.__Global.UTF8ToStr(this.FSubject));
					FH = true;
				}
				else if (SBStrUtils.__Global.StringStartsWith(this.FHeaders.get_Strings(i), "Comment: "))
				{
					byte[] T = SBStrUtils.__Global.StrToUTF8(this.FHeaders.get_Strings(i));
					int Tag = (T == null) ? 0 : T.Length;
					SBUtils.__Global.SetLength(ref Tmp, Tag - 9);
					SBUtils.__Global.SBMove(SBStrUtils.__Global.StrToUTF8(this.FHeaders.get_Strings(i)), 9, Tmp, 0, ((Tmp == null) ? 0 : Tmp.Length));
					if ((Tmp == null ? 0 : Tmp.Length) != (this.FComment == null ? 0 : this.FComment.Length)
						|| !SBUtils.__Global.CompareMem(Tmp, 0, this.FComment, 0, ((Tmp == null) ? 0 : Tmp.Length)))
						this.FHeaders.set_Strings(i, "Comment: " + SBStrUtils.__Global.UTF8ToStr(this.FComment));
					HC = true;
				}
			}

			// Missing lines are added only for non-empty values.
			if (!FH && (((this.FSubject == null) ? 0 : this.FSubject.Length) > 0))
				this.FHeaders.Add("Subject: " + SBStrUtils.__Global.UTF8ToStr(this.FSubject));
			if (!HC && (((this.FComment == null) ? 0 : this.FComment.Length) > 0))
				this.FHeaders.Add("Comment: " + SBStrUtils.__Global.UTF8ToStr(this.FComment));
			SBUtils.__Global.ReleaseArray(ref Tmp);
		}

		private void EncryptBlob3DES(byte[] Key, ref byte[] Blob)
		{
			SBSymmetricCrypto.TEl3DESSymmetricCrypto Obj = new SBSymmetricCrypto.TEl3DESSymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
			// With padding off and the whole Blob encrypted in place, the length of Blob is
			// expected to be a multiple of 8.
			Obj.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
			SBSymmetricCrypto.TElSymmetricKeyMaterial Mat = new SBSymmetricCrypto.TElSymmetricKeyMaterial(null);
			try
			{
				Mat.Key = Key;
				Mat.IV = SBUtils.__Global.ZeroArray(8);
				Obj.KeyMaterial = Mat;
				int i = (Blob == null) ? 0 : Blob.Length;
				Obj.Encrypt(Blob, 0, i, ref Blob, 0, ref i);
			}
			finally
			{
				object __temp = Obj;
				SBUtils.__Global.FreeAndNil(ref __temp);
				Obj = (SBSymmetricCrypto.TEl3DESSymmetricCrypto)__temp;
				__temp = Mat;
				SBUtils.__Global.FreeAndNil(ref __temp);
				Mat = (SBSymmetricCrypto.TElSymmetricKeyMaterial)__temp;
			}
		}

		private byte[] EncodeSSH1PrivateKey(string Passphrase)
		{
			byte[] PubE = null;
			byte[] PubN = null;
			byte[] D = null;
			byte[] P = null;
			byte[] Q = null;
			byte[] DP = null;
			byte[] DQ = null;
			byte[] U = null;
			byte[] __result = null;
			byte[] Blob = null;
			byte[] Tmp = null;
			byte[] TmpIV = null;
			SBUtils.__Global.SetLength(ref __result, 0);
			int PEBits = 0;
			int PNBits = 0;
			int DBits = 0;
			int PBits = 0;
			int QBits = 0;
			int DPBits = 0;
			int DQBits = 0;
			int UBits = 0;
			try
			{
				int E = 0;
				int i = 0;
				uint Nonce = 0;
				uint Bits = 0;

				SBPublicKeyCrypto.TElRSAKeyMaterial KM = new SBPublicKeyCrypto.TElRSAKeyMaterial();
				try
				{
					// The first decode only reports the size of each part in the Bits variables.
					// Each array is then sized from those counts and decoded a second time.
					KM.DecodePrivateKey(this.FKeyBlob, 0, ((this.FKeyBlob == null) ? 0 : this.FKeyBlob.Length),
						ref PubE, 0, ref PEBits, ref PubN, 0, ref PNBits, ref D, 0, ref DBits, ref P, 0, ref PBits, ref Q, 0, ref QBits,
						ref DP, 0, ref DPBits, ref DQ, 0, ref DQBits, ref U, 0, ref UBits);
					// An empty result is returned if any part is missing or the second decode
					// fails.
					if (PEBits <= 0 || PNBits <= 0 || DBits <= 0 || PBits <= 0 || QBits <= 0 || DPBits <= 0 || DQBits <= 0 || UBits <= 0)
						return __result;
					SBUtils.__Global.SetLength(ref PubE, PEBits);
					SBUtils.__Global.SetLength(ref PubN, PNBits);
					SBUtils.__Global.SetLength(ref D, DBits);
					SBUtils.__Global.SetLength(ref P, PBits);
					SBUtils.__Global.SetLength(ref Q, QBits);
					SBUtils.__Global.SetLength(ref U, UBits);
					SBUtils.__Global.SetLength(ref DP, DPBits);
					SBUtils.__Global.SetLength(ref DQ, DQBits);
					if (!KM.DecodePrivateKey(this.FKeyBlob, 0, ((this.FKeyBlob == null) ? 0 : this.FKeyBlob.Length),
						ref PubE, 0, ref PEBits, ref PubN, 0, ref PNBits, ref D, 0, ref DBits, ref P, 0, ref PBits, ref Q, 0, ref QBits,
						ref DP, 0, ref DPBits, ref DQ, 0, ref DQBits, ref U, 0, ref UBits))
						return __result;
				}
				finally
				{
					object __temp = KM;
					SBUtils.__Global.FreeAndNil(ref __temp);
					KM = (SBPublicKeyCrypto.TElRSAKeyMaterial)__temp;
				}

				SBUtils.__Global.SetLength(ref Blob, 4 + DBits + 2 + PBits + 2 + QBits + 2 + UBits + 2);
				Nonce = SBRandom.__Global.SBRndGenerate((uint)65535);
				// The first four bytes are two random bytes, written twice.
				Blob[0] = (byte)((Nonce >> 8) & 255);
				Blob[1] = (byte)(Nonce & 255);
				Blob[2] = (byte)((Nonce >> 8) & 255);
				Blob[3] = (byte)(Nonce & 255);
				int k = 4;
				Bits = (uint)this.BitCount(D);
				// E counts leading bytes that hold no bits. For a 129-byte D whose BitCount is
				// 1024, (1024 + 7) >> 3 = 128, so E = 1 and only 128 bytes are copied after a
				// 2-byte bit count.
				E = DBits - (int)((Bits + 7) >> 3);
				Blob[k] = (byte)((Bits >> 8) & 255);
				Blob[k + 1] = (byte)(Bits & 255);
				SBUtils.__Global.SBMove(D, E, Blob, k + 2, DBits - E);
				// The values are written in the order D, U, Q, P, each preceded by its bit count
				// in two bytes, high byte first.
				k += (2 + DBits - E);
				Bits = (uint)this.BitCount(U);
				E = UBits - (int)((Bits + 7) >> 3);
				Blob[k] = (byte)((Bits >> 8) & 255);
				Blob[k + 1] = (byte)(Bits & 255);
				SBUtils.__Global.SBMove(U, E, Blob, k + 2, UBits - E);
				k += (2 + UBits - E);
				Bits = (uint)this.BitCount(Q);
				E = QBits - (int)((Bits + 7) >> 3);
				Blob[k] = (byte)((Bits >> 8) & 255);
				Blob[k + 1] = (byte)(Bits & 255);
				SBUtils.__Global.SBMove(Q, E, Blob, k + 2, QBits - E);
				k += (2 + QBits - E);
				Bits = (uint)this.BitCount(P);
				E = PBits - (int)((Bits + 7) >> 3);
				Blob[k] = (byte)((Bits >> 8) & 255);
				Blob[k + 1] = (byte)(Bits & 255);
				SBUtils.__Global.SBMove(P, E, Blob, k + 2, PBits - E);
				k += (2 + PBits - E);
				E = k;
				// The blob is extended to a multiple of 8 for the block cipher. For example, k =
				// 532 becomes 536.
				if (E % 8 != 0)
				{
					E = E + (8 - E % 8);
					SBUtils.__Global.SetLength(ref Blob, E);
				}

				SBUtils.__Global.SetLength(ref Tmp, 0);
				if (((Passphrase == null) ? 0 : Passphrase.Length) > 0)
				{
					SBHashFunction.TElHashFunction MDA = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
					// The MD5 digest of the passphrase gives 16 bytes. The first 8 are used to
					// encrypt, the next 8 to decrypt, and the first 8 again to encrypt, all in CBC
					// with padding off.
					Tmp = SBUtils.__Global.BytesOfString(Passphrase);
					MDA.Update(Tmp);
					Tmp = MDA.Finish();
					object __temp = MDA;
					SBUtils.__Global.FreeAndNil(ref __temp);
					MDA = (SBHashFunction.TElHashFunction)__temp;
					SBUtils.__Global.SetLength(ref TmpIV, 8);
					SBUtils.__Global.FillChar(TmpIV, 8, (byte)0, 0);
					SBSymmetricCrypto.TElSymmetricCrypto Obj = new SBSymmetricCrypto.TElSymmetricCrypto(28674, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
					Obj.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
					SBSymmetricCrypto.TElSymmetricKeyMaterial Mat = new SBSymmetricCrypto.TElSymmetricKeyMaterial(null);
					Mat.IV = TmpIV;
					SBUtils.__Global.SBMove(Tmp, 0, TmpIV, 0, 8);
					Mat.Key = TmpIV;
					try
					{
						SBUtils.__Global.SetLength(ref __result, E);
						Obj.KeyMaterial = Mat;
						i = E;
						Obj.Encrypt(Blob, 0, E, ref __result, 0, ref i);
						SBUtils.__Global.SBMove(Tmp, 8, TmpIV, 0, 8);
						Obj.KeyMaterial.Key = TmpIV;
						i = E;
						Obj.Decrypt(__result, 0, E, ref Blob, 0, ref i);
						SBUtils.__Global.SBMove(Tmp, 0, TmpIV, 0, 8);
						Obj.KeyMaterial.Key = TmpIV;
						i = E;
						Obj.Encrypt(Blob, 0, E, ref __result, 0, ref i);
					}
					finally
					{
						__temp = Obj;
						SBUtils.__Global.FreeAndNil(ref __temp);
						Obj = (SBSymmetricCrypto.TElSymmetricCrypto)__temp;
						__temp = Mat;
						SBUtils.__Global.FreeAndNil(ref __temp);
						Mat = (SBSymmetricCrypto.TElSymmetricKeyMaterial)__temp;
					}
				}
				else
				{
					// With no passphrase, the padded blob is returned without encryption.
					__result = Blob;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArrays(ref PubE, ref PubN, ref D, ref P, ref Q, ref U, ref DP, ref DQ);
				SBUtils.__Global.ReleaseArrays(ref Blob, ref Tmp, ref TmpIV);
			}
			return __result;
		}
	}
	#endregion
}
