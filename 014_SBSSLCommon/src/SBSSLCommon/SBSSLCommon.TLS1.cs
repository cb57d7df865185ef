using System;
using System.Security.Cryptography;
using SBUtils;
using SBSSLConstants;
using SBSymmetricCrypto;

namespace SBSSLCommon
{
	/// <summary>
	/// The TLS computations both sides share: the PRF and key block (RFC 2246 5, RFC 5246 5),
	/// the record MAC, padding and AEAD nonces (RFC 5246 6.2.3, RFC 5288), the handshake
	/// transcript hashes, and the byte layout of hello extensions.
	/// </summary>
	public static partial class __Global
	{
		public const int SB_TLS_VERSION_TLS12 = 16;

		public static HashAlgorithm TLS1CreateHash(int Alg)
		{
			switch (Alg)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return MD5.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return SHA1.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return SHA384.Create();
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return SHA512.Create();
				default: return SHA256.Create();
			}
		}

		public static HMAC TLS1CreateHMAC(int Alg, byte[] Key)
		{
			switch (Alg)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return new HMACMD5(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return new HMACSHA1(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return new HMACSHA384(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return new HMACSHA512(Key);
				default: return new HMACSHA256(Key);
			}
		}

		public static int TLS1DigestToAlgorithm(TSBDigestAlgorithm Alg)
		{
			switch (Alg)
			{
				case TSBDigestAlgorithm.daMD5: return SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
				case TSBDigestAlgorithm.daSHA: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				case TSBDigestAlgorithm.daSHA384: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case TSBDigestAlgorithm.daSHA512: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				default: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			}
		}

		static byte[] PHash(int Alg, byte[] Secret, byte[] Seed, int Size)
		{
			byte[] Result = new byte[Size];
			using (HMAC h = TLS1CreateHMAC(Alg, Secret))
			{
				byte[] A = Seed;
				int Pos = 0;
				while (Pos < Size)
				{
					A = h.ComputeHash(A);
					byte[] P = h.ComputeHash(SBUtils.__Global.SBConcatArrays(A, Seed));
					int n = Math.Min(P.Length, Size - Pos);
					System.Buffer.BlockCopy(P, 0, Result, Pos, n);
					Pos += n;
				}
			}
			return Result;
		}

		/// <summary>
		/// PRF(Secret, Label, Seed) of Size bytes: for TLS 1.2 (Version 16) P_hash with PRFHash,
		/// for TLS 1.0 and 1.1 P_MD5 xor P_SHA1 over the two halves of the secret.
		/// </summary>
		public static byte[] TLS1PRF(int Version, int PRFHash, byte[] Secret, string Label, byte[] Seed, int Size)
		{
			byte[] LabelSeed = SBUtils.__Global.SBConcatArrays(System.Text.Encoding.ASCII.GetBytes(Label), Seed ?? new byte[0]);
			if (Version >= SB_TLS_VERSION_TLS12)
				return PHash(PRFHash, Secret, LabelSeed, Size);
			int Half = (Secret.Length + 1) / 2;
			byte[] S1 = SBUtils.__Global.CloneArray(Secret, 0, Half);
			byte[] S2 = SBUtils.__Global.CloneArray(Secret, Secret.Length - Half, Half);
			byte[] R = PHash(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, S1, LabelSeed, Size);
			byte[] R2 = PHash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, S2, LabelSeed, Size);
			for (int i = 0; i < Size; i++)
				R[i] ^= R2[i];
			return R;
		}

		/// <summary>
		/// The hash of the handshake messages that Finished, CertificateVerify and the extended
		/// master secret take: MD5 and SHA-1 side by side before TLS 1.2, the PRF hash in it.
		/// </summary>
		public static byte[] TLS1TranscriptHash(int Version, int PRFHash, byte[] Messages)
		{
			if (Version >= SB_TLS_VERSION_TLS12)
				using (HashAlgorithm h = TLS1CreateHash(PRFHash))
					return h.ComputeHash(Messages);
			using (MD5 m = MD5.Create())
			using (SHA1 s = SHA1.Create())
				return SBUtils.__Global.SBConcatArrays(m.ComputeHash(Messages), s.ComputeHash(Messages));
		}

		/// <summary>
		/// The 13-byte MAC header of a record: sequence number (DTLS: epoch and sequence number),
		/// type, version and length.
		/// </summary>
		public static byte[] TLS1RecordHeader(long SeqNum, int ContentType, TSSLVersion Version, int Length)
		{
			byte[] H = new byte[13];
			for (int i = 0; i < 8; i++)
				H[i] = (byte)(SeqNum >> (56 - 8 * i));
			H[8] = (byte)ContentType;
			H[9] = Version.Major;
			H[10] = Version.Minor;
			H[11] = (byte)(Length >> 8);
			H[12] = (byte)Length;
			return H;
		}

		/// <summary>The DTLS sequence field (RFC 6347 4.1): epoch in the top 16 bits.</summary>
		public static long TLS1DTLSSeq(int Epoch, long SeqNum)
		{
			return ((long)Epoch << 48) | (SeqNum & 0xFFFFFFFFFFFFL);
		}

		/// <summary>HMAC(MACKey, header || data) of a record (RFC 5246 6.2.3.1).</summary>
		public static byte[] TLS1RecordMAC(TSBDigestAlgorithm Digest, byte[] MACKey, long SeqNum, int ContentType, TSSLVersion Version,
			byte[] Data, int Index, int Length)
		{
			using (HMAC h = TLS1CreateHMAC(TLS1DigestToAlgorithm(Digest), MACKey))
			{
				byte[] Hdr = TLS1RecordHeader(SeqNum, ContentType, Version, Length);
				h.TransformBlock(Hdr, 0, Hdr.Length, null, 0);
				h.TransformFinalBlock(Data ?? new byte[0], Index, Length);
				return h.Hash;
			}
		}

		/// <summary>
		/// Data, MAC and CBC padding (each padding byte and the length byte holding the padding
		/// length), with a random first block when the IV is explicit (TLS 1.1 and later): the
		/// running CBC state encrypts it into the record's IV.
		/// </summary>
		public static byte[] TLS1PadCBC(byte[] Data, byte[] MAC, int BlockSize, bool ExplicitIV)
		{
			int Pre = ExplicitIV ? BlockSize : 0;
			int Len = SBUtils.__Global.Length(Data) + SBUtils.__Global.Length(MAC);
			int PadLen = BlockSize - (Len + 1) % BlockSize;
			if (PadLen == BlockSize)
				PadLen = 0;
			byte[] R = new byte[Pre + Len + PadLen + 1];
			if (Pre > 0)
				SBRandom.__Global.SBRndGenerate(R, 0, Pre);
			SBUtils.__Global.SBMove(Data, 0, R, Pre, SBUtils.__Global.Length(Data));
			SBUtils.__Global.SBMove(MAC, 0, R, Pre + SBUtils.__Global.Length(Data), SBUtils.__Global.Length(MAC));
			for (int i = Pre + Len; i < R.Length; i++)
				R[i] = (byte)PadLen;
			return R;
		}

		/// <summary>Runs the (initialized) cipher of a connection direction over Data.</summary>
		public static byte[] TLS1CipherUpdate(TElSymmetricCrypto Crypto, byte[] Data, bool Encrypt)
		{
			int n = SBUtils.__Global.Length(Data);
			byte[] R = new byte[n + 64];
			int Size = R.Length;
			if (n == 0)
				return new byte[0];
			if (Encrypt)
				Crypto.EncryptUpdate(Data, 0, n, ref R, 0, ref Size);
			else
				Crypto.DecryptUpdate(Data, 0, n, ref R, 0, ref Size);
			Array.Resize(ref R, Size);
			return R;
		}

		/// <summary>
		/// The cipher for one direction of a suite (CBC, stream or AEAD), keyed and, but for AEAD,
		/// initialized; null when the suite has no cipher.
		/// </summary>
		public static TElSymmetricCrypto TLS1CreateCipher(TSBEncryptAlgorithm Alg, byte[] Key, byte[] IV, bool Encrypt)
		{
			int Id;
			TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmCBC;
			switch (Alg)
			{
				case TSBEncryptAlgorithm.eaRC4: Id = SBConstants.__Global.SB_ALGORITHM_CNT_RC4; Mode = TSBSymmetricCryptoMode.cmDefault; break;
				case TSBEncryptAlgorithm.eaRC2: Id = SBConstants.__Global.SB_ALGORITHM_CNT_RC2; break;
				case TSBEncryptAlgorithm.eaDES: Id = SBConstants.__Global.SB_ALGORITHM_CNT_DES; break;
				case TSBEncryptAlgorithm.ea3DES: Id = SBConstants.__Global.SB_ALGORITHM_CNT_3DES; break;
				case TSBEncryptAlgorithm.eaIDEA: Id = 0x7014; break;
				case TSBEncryptAlgorithm.eaAES128: Id = SBConstants.__Global.SB_ALGORITHM_CNT_AES128; break;
				case TSBEncryptAlgorithm.eaAES256: Id = SBConstants.__Global.SB_ALGORITHM_CNT_AES256; break;
				case TSBEncryptAlgorithm.eaCamellia128: Id = 0x7019; break;
				case TSBEncryptAlgorithm.eaCamellia256: Id = 0x701B; break;
				case TSBEncryptAlgorithm.eaSeed: Id = 0x7020; break;
				case TSBEncryptAlgorithm.eaAES128GCM: Id = SBConstants.__Global.SB_ALGORITHM_CNT_AES128; Mode = TSBSymmetricCryptoMode.cmGCM; break;
				case TSBEncryptAlgorithm.eaAES256GCM: Id = SBConstants.__Global.SB_ALGORITHM_CNT_AES256; Mode = TSBSymmetricCryptoMode.cmGCM; break;
				default: return null;
			}
			TElSymmetricKeyMaterial KM = new TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			KM.Key = Key;
			if (Mode != TSBSymmetricCryptoMode.cmGCM && SBUtils.__Global.Length(IV) > 0)
				KM.IV = IV;
			TElSymmetricCrypto C = new TElSymmetricCrypto(Id, Mode, (SBCryptoProv.TElCustomCryptoProvider)null);
			C.KeyMaterial = KM;
			if (Mode == TSBSymmetricCryptoMode.cmGCM)
				return C;
			C.Padding = TSBSymmetricCipherPadding.cpNone;
			if (Encrypt)
				C.InitializeEncryption();
			else
				C.InitializeDecryption();
			return C;
		}

		/// <summary>
		/// A record under an AES-GCM suite (RFC 5288 3): the 8-byte explicit nonce (here the
		/// sequence number), the ciphertext and the tag.
		/// </summary>
		public static byte[] TLS1EncryptAEAD(TElSymmetricCrypto Crypto, byte[] FixedIV, long SeqNum, byte[] AAD, byte[] Data)
		{
			byte[] Explicit = new byte[8];
			for (int i = 0; i < 8; i++)
				Explicit[i] = (byte)(SeqNum >> (56 - 8 * i));
			Crypto.TagSize = 16;
			Crypto.Nonce = SBUtils.__Global.SBConcatArrays(FixedIV, Explicit);
			int n = SBUtils.__Global.Length(Data);
			byte[] R = new byte[8 + n + 16];
			int Size = n + 16;
			byte[] Out = new byte[Size];
			Crypto.EncryptAEAD(AAD, 0, AAD.Length, Data ?? new byte[0], 0, n, ref Out, 0, ref Size);
			SBUtils.__Global.SBMove(Explicit, 0, R, 0, 8);
			SBUtils.__Global.SBMove(Out, 0, R, 8, Size);
			return R;
		}

		/// <summary>Writes Value in Size big-endian bytes into Buffer at Index.</summary>
		public static void TLS1PutInt(byte[] Buffer, int Index, int Value, int Size)
		{
			for (int i = 0; i < Size; i++)
				Buffer[Index + i] = (byte)(Value >> (8 * (Size - 1 - i)));
		}

		/// <summary>Data with a big-endian length prefix of PrefixSize bytes.</summary>
		public static byte[] TLS1Prefixed(byte[] Data, int PrefixSize)
		{
			int n = SBUtils.__Global.Length(Data);
			byte[] R = new byte[PrefixSize + n];
			TLS1PutInt(R, 0, n, PrefixSize);
			SBUtils.__Global.SBMove(Data, 0, R, PrefixSize, n);
			return R;
		}

		/// <summary>
		/// The extensions block of a hello (2-byte total length, then type, length and data of
		/// each enabled extension of Exts and each of Extra, given as type-prefixed items).
		/// </summary>
		public static byte[] TLS1WriteExtensions(TElCustomSSLExtension[] Exts, params byte[][] Extra)
		{
			System.IO.MemoryStream S = new System.IO.MemoryStream();
			foreach (TElCustomSSLExtension e in Exts)
				if (e != null && e.Enabled)
				{
					byte[] d = e.ExtensionData;
					S.WriteByte((byte)(e.ExtensionType >> 8));
					S.WriteByte((byte)e.ExtensionType);
					byte[] p = TLS1Prefixed(d, 2);
					S.Write(p, 0, p.Length);
				}
			foreach (byte[] x in Extra)
				if (x != null)
					S.Write(x, 0, x.Length);
			return S.Length == 0 ? new byte[0] : TLS1Prefixed(S.ToArray(), 2);
		}

		/// <summary>One extension item: type, 2-byte length, data.</summary>
		public static byte[] TLS1ExtensionItem(int Type, byte[] Data)
		{
			byte[] p = TLS1Prefixed(Data, 2);
			byte[] R = new byte[2 + p.Length];
			TLS1PutInt(R, 0, Type, 2);
			SBUtils.__Global.SBMove(p, 0, R, 2, p.Length);
			return R;
		}

		/// <summary>
		/// Reads the extensions block at Index (Size bytes, 2-byte length first) into Target:
		/// known ones become enabled with their data; every (type, data) pair is returned.
		/// A malformed block returns null.
		/// </summary>
		public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, byte[]>> TLS1ReadExtensions(byte[] Buffer, int Index, int Size, TElCustomSSLExtensions Target)
		{
			var R = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, byte[]>>();
			if (Size < 2)
				return R;
			int Len = (Buffer[Index] << 8) | Buffer[Index + 1];
			if (Len > Size - 2)
				return null;
			int Pos = Index + 2, End = Index + 2 + Len;
			while (Pos + 4 <= End)
			{
				int Type = (Buffer[Pos] << 8) | Buffer[Pos + 1];
				int L = (Buffer[Pos + 2] << 8) | Buffer[Pos + 3];
				if (Pos + 4 + L > End)
					return null;
				byte[] Data = SBUtils.__Global.CloneArray(Buffer, Pos + 4, L);
				R.Add(new System.Collections.Generic.KeyValuePair<int, byte[]>(Type, Data));
				TElCustomSSLExtension e = null;
				switch (Type)
				{
					case 0xFF01: e = Target.RenegotiationInfo; break;
					case 10: e = Target.ECCurves; break;
					case 11: e = Target.ECPoints; break;
					case 2: e = Target.ClientCertURLs; break;
					case 35:
						Target.StatelessTLS = true;
						Target.SessionTicket = Data;
						break;
				}
				if (e != null)
				{
					e.ExtensionData = Data;
					e.Enabled = true;
				}
				Pos += 4 + L;
			}
			return Pos == End ? R : null;
		}

		/// <summary>The shared secret g^xy mod p (leading zero bytes stripped, RFC 5246 8.1.2).</summary>
		public static byte[] TLS1DHAgree(byte[] P, byte[] PeerY, byte[] X)
		{
			System.Numerics.BigInteger p = ToBig(P), y = ToBig(PeerY), x = ToBig(X);
			return FromBig(System.Numerics.BigInteger.ModPow(y, x, p));
		}

		/// <summary>A DH key pair for the group (P, G): the private X and public G^X mod P.</summary>
		public static void TLS1DHGenerate(byte[] P, byte[] G, out byte[] X, out byte[] Y)
		{
			System.Numerics.BigInteger p = ToBig(P);
			X = new byte[Math.Max(32, Math.Min(SBUtils.__Global.Length(P) - 1, 64))];
			SBRandom.__Global.SBRndGenerate(X, 0, X.Length);
			X[0] |= 0x40;
			Y = FromBig(System.Numerics.BigInteger.ModPow(ToBig(G), ToBig(X), p));
		}

		public static System.Numerics.BigInteger ToBig(byte[] B)
		{
			byte[] le = new byte[SBUtils.__Global.Length(B) + 1];
			for (int i = 0; i < le.Length - 1; i++)
				le[i] = B[B.Length - 1 - i];
			return new System.Numerics.BigInteger(le);
		}

		public static byte[] FromBig(System.Numerics.BigInteger V)
		{
			byte[] le = V.ToByteArray();
			int n = le.Length;
			while (n > 1 && le[n - 1] == 0)
				n--;
			byte[] R = new byte[n];
			for (int i = 0; i < n; i++)
				R[i] = le[n - 1 - i];
			return R;
		}

		static Org.BouncyCastle.Asn1.X9.X9ECParameters TLS1Curve(int TlsCurve)
		{
			string Name = TlsCurve == 23 ? "P-256" : TlsCurve == 24 ? "P-384" : TlsCurve == 25 ? "P-521" : null;
			return Name == null ? null : Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByName(Name);
		}

		/// <summary>Whether the named group (RFC 8422 5.1.1) is one these routines compute with.</summary>
		public static bool TLS1IsCurveSupported(int TlsCurve)
		{
			return TlsCurve == 23 || TlsCurve == 24 || TlsCurve == 25 || TlsCurve == 29;
		}

		/// <summary>
		/// An ephemeral key pair on a named group: the private scalar and the public value as it
		/// goes on the wire (an uncompressed point; for x25519 the 32-byte u-coordinate).
		/// </summary>
		public static void TLS1ECGenerate(int TlsCurve, out byte[] D, out byte[] Q)
		{
			if (TlsCurve == 29)
			{
				D = new byte[32];
				SBRandom.__Global.SBRndGenerate(D, 0, 32);
				Q = new byte[32];
				Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMultBase(D, 0, Q, 0);
				return;
			}
			var C = TLS1Curve(TlsCurve);
			Org.BouncyCastle.Math.BigInteger d;
			byte[] b = new byte[(C.N.BitLength + 7) / 8 + 8];
			do
			{
				SBRandom.__Global.SBRndGenerate(b, 0, b.Length);
				d = new Org.BouncyCastle.Math.BigInteger(1, b).Mod(C.N);
			} while (d.SignValue == 0);
			D = d.ToByteArrayUnsigned();
			Q = C.G.Multiply(d).Normalize().GetEncoded(false);
		}

		/// <summary>The ECDH shared secret: the x-coordinate of D times the peer's point (x25519: RFC 7748).</summary>
		public static byte[] TLS1ECAgree(int TlsCurve, byte[] D, byte[] PeerQ)
		{
			if (TlsCurve == 29)
			{
				byte[] R = new byte[32];
				if (SBUtils.__Global.Length(PeerQ) != 32 || !Org.BouncyCastle.Math.EC.Rfc7748.X25519.CalculateAgreement(D, 0, PeerQ, 0, R, 0))
					throw new ESecureBlackboxError("Invalid x25519 public value");
				return R;
			}
			var C = TLS1Curve(TlsCurve);
			var P = C.Curve.DecodePoint(PeerQ).Multiply(new Org.BouncyCastle.Math.BigInteger(1, D)).Normalize();
			if (P.IsInfinity)
				throw new ESecureBlackboxError("Invalid EC public value");
			return Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray((C.Curve.FieldSize + 7) / 8, P.AffineXCoord.ToBigInteger());
		}
	}
}
