using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Security;
using SBCryptoProv;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// An elliptic-curve key of the built-in provider on a named prime curve (25101 P-256, 25102
	/// P-384, 25103 P-521): the public point Q = (QX, QY) and, for a secret key, D. The secret
	/// blob is the SEC1 ECPrivateKey; the public export is the uncompressed point. The curve
	/// arithmetic is BouncyCastle's.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInECCryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		internal int FCurve;
		internal byte[] FQX;
		internal byte[] FQY;
		internal byte[] FD;
		internal byte[] FHashAlgorithm;

		public TElBuiltInECCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FCurve = SBConstants.__Global.SB_EC_SECP256R1;
			Reset();
		}

		static int Len(byte[] A)
		{
			return A != null ? A.Length : 0;
		}

		/// <summary>
		/// The BouncyCastle name of a curve code; null for a curve that isn't supported.
		/// </summary>
		internal static string CurveName(int Curve)
		{
			switch (Curve)
			{
				case 25101: return "P-256";
				case 25102: return "P-384";
				case 25103: return "P-521";
				default: return null;
			}
		}

		/// <summary>
		/// The curve code of a named-curve OID; 0 when the curve isn't supported.
		/// </summary>
		internal static int CurveByOID(byte[] OID)
		{
			for (int Curve = 25101; Curve <= 25103; Curve++)
				if (SBUtils.__Global.CompareContent(OID, CurveOID(Curve)))
					return Curve;
			return 0;
		}

		internal static byte[] CurveOID(int Curve)
		{
			DerObjectIdentifier OID = ECNamedCurveTable.GetOid(CurveName(Curve));
			byte[] Der = OID.GetEncoded();
			return SBUtils.__Global.CloneBuffer(Der, 2, Der.Length - 2);
		}

		internal static ECDomainParameters Domain(int Curve)
		{
			string Name = CurveName(Curve);
			if (Name == null)
				throw new EElCryptoKeyError("Unsupported elliptic curve");
			X9ECParameters P = ECNamedCurveTable.GetByName(Name);
			return new ECDomainParameters(P.Curve, P.G, P.N, P.H, P.GetSeed());
		}

		/// <summary>
		/// The size of a field element (and of each coordinate) in bytes.
		/// </summary>
		internal static int FieldBytes(int Curve)
		{
			return (Domain(Curve).Curve.FieldSize + 7) >> 3;
		}

		internal static byte[] Unsigned(BigInteger V, int Size)
		{
			return BigIntegers.AsUnsignedByteArray(Size, V);
		}

		internal ECPublicKeyParameters PublicParameters()
		{
			ECDomainParameters D = Domain(FCurve);
			return new ECPublicKeyParameters(D.Curve.CreatePoint(new BigInteger(1, FQX), new BigInteger(1, FQY)), D);
		}

		internal ECPrivateKeyParameters PrivateParameters()
		{
			return new ECPrivateKeyParameters(new BigInteger(1, FD), Domain(FCurve));
		}

		protected override bool GetIsPublic()
		{
			return (Len(FQX) > 0) && (Len(FQY) > 0);
		}

		protected override bool GetIsSecret()
		{
			return Len(FD) > 0;
		}

		protected override bool GetIsExportable()
		{
			return true;
		}

		protected override bool GetIsPersistent()
		{
			return false;
		}

		/// <summary>
		/// The point lies on the curve and, for a secret key, equals D times the base point.
		/// </summary>
		protected override bool GetIsValid()
		{
			try
			{
				ECPublicKeyParameters Pub = PublicParameters();
				if (!Pub.Q.IsValid())
					return false;
				return !GetIsSecret() || Pub.Parameters.G.Multiply(new BigInteger(1, FD)).Normalize().Equals(Pub.Q.Normalize());
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected override int GetBits()
		{
			return CurveName(FCurve) == null ? 0 : Domain(FCurve).Curve.FieldSize;
		}

		protected override int GetAlgorithm()
		{
			return 29701;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		public override void Reset()
		{
			FQX = SBUtils.__Global.EmptyBuffer;
			FQY = SBUtils.__Global.EmptyBuffer;
			FD = SBUtils.__Global.EmptyBuffer;
			FHashAlgorithm = SBUtils.__Global.EmptyBuffer;
		}

		void SetPoint(Org.BouncyCastle.Math.EC.ECPoint Q)
		{
			Q = Q.Normalize();
			int Size = FieldBytes(FCurve);
			FQX = Unsigned(Q.AffineXCoord.ToBigInteger(), Size);
			FQY = Unsigned(Q.AffineYCoord.ToBigInteger(), Size);
		}

		/// <summary>
		/// A new key pair on the current curve; with no curve set, the curve of Bits bits.
		/// </summary>
		public override void Generate(int Bits, SBRDN.TElRelativeDistinguishedName Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			if (CurveName(FCurve) == null)
				FCurve = Bits > 384 ? 25103 : Bits > 256 ? 25102 : 25101;
			ECKeyPairGenerator Gen = new ECKeyPairGenerator();
			Gen.Init(new ECKeyGenerationParameters(Domain(FCurve), new SecureRandom()));
			Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair Pair = Gen.GenerateKeyPair();
			FD = Unsigned(((ECPrivateKeyParameters)Pair.Private).D, (Domain(FCurve).N.BitLength + 7) >> 3);
			SetPoint(((ECPublicKeyParameters)Pair.Public).Q);
		}

		/// <summary>
		/// Takes the public point, uncompressed (04 X Y) or compressed, on the current curve.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			try
			{
				SetPoint(Domain(FCurve).Curve.DecodePoint(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size)));
			}
			catch (Exception)
			{
				throw new EElCryptoKeyError("Invalid public key");
			}
			FD = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Takes a SEC1 ECPrivateKey; its curve, when named, becomes the key's curve, and a
		/// missing public point is computed from D.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			try
			{
				ECPrivateKeyStructure K = ECPrivateKeyStructure.GetInstance(Asn1Object.FromByteArray(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size)));
				Asn1Object P = K.Parameters != null ? K.Parameters.ToAsn1Object() : null;
				if (P is DerObjectIdentifier)
				{
					byte[] Der = P.GetEncoded();
					int Curve = CurveByOID(SBUtils.__Global.CloneBuffer(Der, 2, Der.Length - 2));
					if (Curve == 0)
						throw new EElCryptoKeyError("Unsupported elliptic curve");
					FCurve = Curve;
				}
				ECDomainParameters D = Domain(FCurve);
				BigInteger Secret = K.GetKey();
				FD = Unsigned(Secret, (D.N.BitLength + 7) >> 3);
				DerBitString Pub = K.PublicKey;
				SetPoint(Pub != null ? D.Curve.DecodePoint(Pub.GetBytes()) : D.G.Multiply(Secret));
			}
			catch (EElCryptoKeyError)
			{
				throw;
			}
			catch (Exception)
			{
				throw new EElCryptoKeyError("Invalid secret key");
			}
		}

		static void Put(byte[] Blob, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Size == 0)
			{
				Size = Blob.Length;
				return;
			}
			if (Size < Blob.Length)
				throw new EElCryptoKeyError("Buffer too small");
			Size = Blob.Length;
			SBUtils.__Global.Move(Blob, 0, Buffer, StartIndex, Size);
		}

		/// <summary>
		/// The uncompressed point 04 X Y.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			if (!GetIsPublic())
				throw new EElCryptoKeyError("No public key");
			Put(SBUtils.__Global.SBConcatArrays(new byte[] { 4 }, FQX, FQY), ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			if (!GetIsSecret())
				throw new EElCryptoKeyError("No secret key");
			ECDomainParameters D = Domain(FCurve);
			byte[] Der = new ECPrivateKeyStructure(D.N.BitLength, new BigInteger(1, FD),
				new DerBitString(SBUtils.__Global.SBConcatArrays(new byte[] { 4 }, FQX, FQY)), ECNamedCurveTable.GetOid(CurveName(FCurve))).GetDerEncoded();
			Put(Der, ref Buffer, StartIndex, ref Size);
		}

		public override TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			TElBuiltInECCryptoKey Result = (TElBuiltInECCryptoKey)ClonePublic(Params);
			Result.FD = FD;
			return Result;
		}

		public override TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			TElBuiltInECCryptoKey Result = new TElBuiltInECCryptoKey(FCryptoProvider);
			Result.FCurve = FCurve;
			Result.FQX = FQX;
			Result.FQY = FQY;
			Result.FHashAlgorithm = FHashAlgorithm;
			return Result;
		}

		public override void ClearPublic()
		{
			Reset();
		}

		public override void ClearSecret()
		{
			FD = SBUtils.__Global.EmptyBuffer;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE)) return SBCryptoProvUtils.__Global.GetBufferFromInteger(FCurve);
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX)) return FQX;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY)) return FQY;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D)) return FD;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM) && (Len(FHashAlgorithm) > 0)) return FHashAlgorithm;
			return Default;
		}

		/// <summary>
		/// Setting the curve drops the key; X, Y and D are taken as given (big-endian, padded to
		/// the field size).
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE))
			{
				int Curve = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
				if (CurveName(Curve) == null)
					throw new EElCryptoKeyError("Unsupported elliptic curve");
				if (Curve != FCurve)
					Reset();
				FCurve = Curve;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX))
				FQX = Unsigned(new BigInteger(1, Value ?? new byte[0]), FieldBytes(FCurve));
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY))
				FQY = Unsigned(new BigInteger(1, Value ?? new byte[0]), FieldBytes(FCurve));
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D))
				FD = SBUtils.__Global.CloneArray(Value);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
				FHashAlgorithm = SBUtils.__Global.CloneArray(Value);
		}
	}
}
