/*
 * Holds the values of an SRP exchange in one shared SRP context and exposes each of them as a byte
 * array. Every getter converts the matching big integer in the context to bytes on each call.
 * Assign and Clone copy one instance into another through those getters. The two LoadPublic
 * overloads fill the context, either from separate arrays or from one length-prefixed buffer.
 * MetaClass lets the base type create instances without naming this class.
 */
using System;

using SBUtils;
using SBConstants;
using SBMath;
using SBASN1Tree;
using SBASN1;
using SBSRP;
using SBX509;
using SBRandom;
using SBCustomCrypto;
using SBCryptoProv;
using SBCryptoProvUtils;

namespace SBPublicKeyCrypto
{
	public partial class TElSRPKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Shared by every getter, Assign and both LoadPublic overloads. The constructor must
		/// initialise it before any of them run.
		/// </summary>
		protected internal TSRPContext FSRPContext;

		/// <summary>
		/// Converts the context's salt to bytes on each call. The other Get methods do the same for
		/// their own field.
		/// </summary>
		protected internal byte[] GetSalt()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.Salt);
			return Result;
		}

		protected internal byte[] GetN()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.N);
			return Result;
		}

		protected internal byte[] GetG()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.G);
			return Result;
		}

		protected internal byte[] GetX()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.X);
			return Result;
		}

		protected internal byte[] GetA()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.A);
			return Result;
		}

		protected internal byte[] GetK()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.K);
			return Result;
		}

		protected internal byte[] GetA_small()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.A_Small);
			return Result;
		}

		protected internal byte[] GetB()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.B);
			return Result;
		}

		protected internal byte[] GetB_small()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.B_Small);
			return Result;
		}

		protected internal byte[] GetV()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.V);
			return Result;
		}

		protected internal byte[] GetU()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.U);
			return Result;
		}

		protected internal byte[] GetS()
		{
			byte[] Result = SBSRP.__Global.LIntToBytes(FSRPContext.S);
			return Result;
		}

		public TElSRPKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElSRPKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			// Prepares the context before any values are loaded into it.
			SBSRP.__Global.SrpInitContext(ref FSRPContext);
		}

		public override void Assign(TElKeyMaterial Source)
		{
			// Only another SRP key material is accepted. Any other type raises
			// EElPublicKeyCryptoError before anything is copied.
			if (!(Source is TElSRPKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}
			TElSRPKeyMaterial Mat = Source as TElSRPKeyMaterial;

			// Each source value is read through its property, so it is converted to bytes and then
			// loaded back into this context. All twelve values are copied, both public and secret
			// ones.
			SBSRP.__Global.LInitBytes(FSRPContext.N, Mat.N);
			SBSRP.__Global.LInitBytes(FSRPContext.Salt, Mat.Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, Mat.G);
			SBSRP.__Global.LInitBytes(FSRPContext.X, Mat.X);
			SBSRP.__Global.LInitBytes(FSRPContext.A, Mat.A);
			SBSRP.__Global.LInitBytes(FSRPContext.K, Mat.K);
			SBSRP.__Global.LInitBytes(FSRPContext.A_Small, Mat.A_small);
			SBSRP.__Global.LInitBytes(FSRPContext.B, Mat.B);
			SBSRP.__Global.LInitBytes(FSRPContext.B_Small, Mat.B_small);
			SBSRP.__Global.LInitBytes(FSRPContext.V, Mat.V);
			SBSRP.__Global.LInitBytes(FSRPContext.U, Mat.U);
			SBSRP.__Global.LInitBytes(FSRPContext.S, Mat.S);
			// The context is marked as initialized only after every value has been copied.
			FSRPContext.Initialized = true;
		}

		/// <summary>
		/// Loads the public values N, G, salt and verifier, then runs SrpServerInit on the context.
		/// This overload always returns true.
		/// </summary>
		public bool LoadPublic(byte[] N, byte[] G, byte[] Salt, byte[] V)
		{
			SBSRP.__Global.LInitBytes(FSRPContext.N, N);
			SBSRP.__Global.LInitBytes(FSRPContext.Salt, Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, G);
			SBSRP.__Global.LInitBytes(FSRPContext.V, V);
			SBSRP.__Global.SrpServerInit(ref FSRPContext);
			return true;
		}

		/// <summary>
		/// Reads N, G, salt and B, in that order, from one buffer. N, G and B each carry a two-byte
		/// big-endian length, and the salt carries a one-byte length. For example, bytes 00 03
		/// followed by three bytes load a 3-byte N and move pos to 5. A null or short buffer gives
		/// false. Fields parsed before the failure stay written to the context. This overload loads
		/// B, not V, and does not call SrpServerInit.
		/// </summary>
		public bool LoadPublic(byte[] Buffer)
		{
			int i = Buffer == null ? 0 : Buffer.Length;
			int j, pos = 0;
			byte[] buf = null;
			bool Result = true;

			// At least two bytes must remain to hold N's length.
			if (pos + 2 > i)
				Result = false;
			j = 0;
			if (Result)
			{
				// Combines the high and low bytes, so 01 00 gives a length of 256.
				j = Buffer[0 + pos] << 8 | Buffer[1 + pos];
				SBUtils.__Global.SetLength(ref buf, j);
				if (j + pos + 2 > i)
					Result = false;
			}
			if (Result)
			{
				SBUtils.__Global.Move(Buffer, 2 + pos, buf, 0, j);
				SBMath.__Global.LInit(ref FSRPContext.N, SBUtils.__Global.BinaryToString(buf));
			}
			// pos advances even after a failure. Once Result is false, though, all later steps are
			// skipped.
			pos = pos + j + 2;

			if (pos + 2 > i)
				Result = false;
			if (Result)
			{
				j = Buffer[0 + pos] << 8 | Buffer[1 + pos];
				SBUtils.__Global.SetLength(ref buf, j);
				if (j + pos + 2 > i)
					Result = false;
			}
			if (Result)
			{
				SBUtils.__Global.Move(Buffer, 2 + pos, buf, 0, j);
				SBMath.__Global.LInit(ref FSRPContext.G, SBUtils.__Global.BinaryToString(buf));
			}
			pos = pos + j + 2;

			if (pos + 2 > i)
				Result = false;
			if (Result)
			{
				// The salt length is a single byte, so it can be at most 255.
				j = Buffer[0 + pos];
				SBUtils.__Global.SetLength(ref buf, j);
				if (j + pos + 1 > i)
					Result = false;
			}
			if (Result)
			{
				SBUtils.__Global.Move(Buffer, 1 + pos, buf, 0, j);
				SBMath.__Global.LInit(ref FSRPContext.Salt, SBUtils.__Global.BinaryToString(buf));
			}
			pos = pos + j + 1;

			if (pos + 2 > i)
				Result = false;
			if (Result)
			{
				j = Buffer[0 + pos] << 8 | Buffer[1 + pos];
				SBUtils.__Global.SetLength(ref buf, j);
				if (j + pos + 2 > i)
					Result = false;
			}
			if (Result)
			{
				SBUtils.__Global.Move(Buffer, 2 + pos, buf, 0, j);
				SBMath.__Global.LInit(ref FSRPContext.B, SBUtils.__Global.BinaryToString(buf));
			}

			return Result;
		}


		// cloning constructors
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			// The clone uses the same provider, and Assign then copies every context value into
			// it.
			SBCustomCrypto.TElKeyMaterial Result = new TElSRPKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

		#region MetaClass stuff

		/// <summary>
		/// Lets callers create TElSRPKeyMaterial instances through the shared metaclass, with or
		/// without a provider.
		/// </summary>
		public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			internal static readonly TElSRPKeyMaterial.MetaClass instance;

			protected internal MetaClass() 
			{
				
			}

			public static TElSRPKeyMaterial.MetaClass Instance { get { return instance; } }

			static MetaClass() 
			{
				
				// The single instance is created once, in the static constructor. Both Instance
				// and GetMetaClass return it.
				instance = new TElSRPKeyMaterial.MetaClass();
			}

			public override System.Type ActualType { get { return typeof(TElSRPKeyMaterial); } }

			public override object @new() { return new TElSRPKeyMaterial(); }

			public override object @new(TElCustomCryptoProvider Prov) { return new TElSRPKeyMaterial(Prov); }
		} // class MetaClass

		public override TElPublicKeyMaterial.MetaClass GetMetaClass() 
		{ 
			return TElSRPKeyMaterial.MetaClass.instance; 
		}

		#endregion
		/// <summary>
		/// Each property converts its value anew on every read, so callers may want to hold on to
		/// the result instead of reading it repeatedly.
		/// </summary>
		public byte[] Salt { get { return GetSalt(); } }
		public byte[] N { get { return GetN(); } }
		public byte[] G { get { return GetG(); } }
		public byte[] X { get { return GetX(); } }
		public byte[] A { get { return GetA(); } }
		public byte[] K { get { return GetK(); } }
		public byte[] A_small { get { return GetA_small(); } }
		public byte[] B { get { return GetB(); } }
		public byte[] B_small { get { return GetB_small(); } }
		public byte[] V { get { return GetV(); } }
		public byte[] U { get { return GetU(); } }
		public byte[] S { get { return GetS(); } }
	} // class TElSRPKeyMaterial
} // namespace SBPublicKeyCrypto
