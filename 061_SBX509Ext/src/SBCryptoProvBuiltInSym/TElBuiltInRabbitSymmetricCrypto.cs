using SBSymmetricCrypto;
using System;
using SBUtils;
using SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Rabbit stream cipher (RFC 4503): a 128-bit key and, when the key material carries one,
	/// a 64-bit IV. Encryption and decryption XOR the same keystream, which runs on across calls.
	/// </summary>
	public class TElBuiltInRabbitSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		const int SB_ALGORITHM_STRMCNR_RABBIT = 28705;

		static readonly uint[] A = { 0x4D34D34D, 0xD34D34D3, 0x34D34D34, 0x4D34D34D, 0xD34D34D3, 0x34D34D34, 0x4D34D34D, 0xD34D34D3 };

		protected uint[] FX = new uint[8];
		protected uint[] FC = new uint[8];
		protected uint FCarry;
		protected byte[] FStream = new byte[16];
		protected int FStreamPos = 16;

		static uint Rotl(uint V, int N)
		{
			return (V << N) | (V >> (32 - N));
		}

		static uint G(uint U, uint V)
		{
			ulong S = U + V;
			S *= S;
			return (uint)S ^ (uint)(S >> 32);
		}

		void NextState()
		{
			uint[] Old = (uint[])FC.Clone();
			uint Carry = FCarry;
			for (int i = 0; i < 8; i++)
			{
				ulong T = (ulong)FC[i] + A[i] + Carry;
				FC[i] = (uint)T;
				Carry = (uint)(T >> 32);
			}
			FCarry = Carry;
			uint[] Gs = new uint[8];
			for (int i = 0; i < 8; i++) Gs[i] = G(FX[i], FC[i]);
			FX[0] = Gs[0] + Rotl(Gs[7], 16) + Rotl(Gs[6], 16);
			FX[1] = Gs[1] + Rotl(Gs[0], 8) + Gs[7];
			FX[2] = Gs[2] + Rotl(Gs[1], 16) + Rotl(Gs[0], 16);
			FX[3] = Gs[3] + Rotl(Gs[2], 8) + Gs[1];
			FX[4] = Gs[4] + Rotl(Gs[3], 16) + Rotl(Gs[2], 16);
			FX[5] = Gs[5] + Rotl(Gs[4], 8) + Gs[3];
			FX[6] = Gs[6] + Rotl(Gs[5], 16) + Rotl(Gs[4], 16);
			FX[7] = Gs[7] + Rotl(Gs[6], 8) + Gs[5];
		}

		static uint Le(byte[] B, int I)
		{
			return (uint)(B[I] | (B[I + 1] << 8) | (B[I + 2] << 16) | (B[I + 3] << 24));
		}

		/// <summary>
		/// Key setup, then the IV setup when the key material holds an 8-byte IV.
		/// </summary>
		void Setup()
		{
			byte[] K = FKeyMaterial.Value;
			uint K0 = Le(K, 0), K1 = Le(K, 4), K2 = Le(K, 8), K3 = Le(K, 12);
			FX[0] = K0; FX[2] = K1; FX[4] = K2; FX[6] = K3;
			FX[1] = (K3 << 16) | (K2 >> 16); FX[3] = (K0 << 16) | (K3 >> 16);
			FX[5] = (K1 << 16) | (K0 >> 16); FX[7] = (K2 << 16) | (K1 >> 16);
			FC[0] = Rotl(K2, 16); FC[2] = Rotl(K3, 16); FC[4] = Rotl(K0, 16); FC[6] = Rotl(K1, 16);
			FC[1] = (K0 & 0xFFFF0000) | (K1 & 0xFFFF); FC[3] = (K1 & 0xFFFF0000) | (K2 & 0xFFFF);
			FC[5] = (K2 & 0xFFFF0000) | (K3 & 0xFFFF); FC[7] = (K3 & 0xFFFF0000) | (K0 & 0xFFFF);
			FCarry = 0;
			for (int i = 0; i < 4; i++) NextState();
			for (int i = 0; i < 8; i++) FC[i] ^= FX[(i + 4) & 7];
			byte[] IV = FKeyMaterial.IV;
			if ((IV != null) && (IV.Length == 8))
			{
				uint I0 = Le(IV, 0), I2 = Le(IV, 4);
				uint I1 = (I0 >> 16) | (I2 & 0xFFFF0000), I3 = (I2 << 16) | (I0 & 0xFFFF);
				uint[] Iv = { I0, I1, I2, I3 };
				for (int i = 0; i < 8; i++) FC[i] ^= Iv[i & 3];
				for (int i = 0; i < 4; i++) NextState();
			}
			FStreamPos = 16;
		}

		void Crypt(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			for (int i = 0; i < Size; i++)
			{
				if (FStreamPos == 16)
				{
					NextState();
					uint[] S = { FX[0] ^ (FX[5] >> 16) ^ (FX[3] << 16), FX[2] ^ (FX[7] >> 16) ^ (FX[5] << 16),
						FX[4] ^ (FX[1] >> 16) ^ (FX[7] << 16), FX[6] ^ (FX[3] >> 16) ^ (FX[1] << 16) };
					for (int j = 0; j < 16; j++) FStream[j] = (byte)(S[j >> 2] >> ((j & 3) << 3));
					FStreamPos = 0;
				}
				OutBuffer[OutIndex + i] = (byte)(Buffer[Index + i] ^ FStream[FStreamPos++]);
			}
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if ((Material.Value == null) || (Material.Value.Length != 16))
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			Crypt(Buffer, Index, ref OutBuffer, OutIndex, Size);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			Crypt(Buffer, Index, ref OutBuffer, OutIndex, Size);
		}

		public TElBuiltInRabbitSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (AlgID != SB_ALGORITHM_STRMCNR_RABBIT)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", new object[] { AlgID }));
			if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault)
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
			FBlockSize = 1;
		}

		public TElBuiltInRabbitSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
		{
			throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", new object[] { SBStrUtils.__Global.OIDToStr(AlgOID) }));
		}

		public TElBuiltInRabbitSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(SB_ALGORITHM_STRMCNR_RABBIT, Mode)
		{
		}

		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			Setup();
		}

		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			Setup();
		}

		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			internal static readonly TElBuiltInRabbitSymmetricCrypto.MetaClass instance = new MetaClass();
			protected internal MetaClass() { }
			public static MetaClass Instance { get { return instance; } }
			public override Type ActualType { get { return typeof(TElBuiltInRabbitSymmetricCrypto); } }

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRabbitSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRabbitSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRabbitSymmetricCrypto(AlgID, Mode);
			}

			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 0;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 0;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return false;
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				return AlgID == SB_ALGORITHM_STRMCNR_RABBIT;
			}

			protected internal override bool GetIsStreamCipher()
			{
				return true;
			}
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() { return TElBuiltInRabbitSymmetricCrypto.MetaClass.instance; }
	}
}
