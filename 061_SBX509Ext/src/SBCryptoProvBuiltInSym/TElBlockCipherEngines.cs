using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// The block cipher engines behind the built-in ciphers' key schedules. A schedule holds the
	/// raw key and the direction (see Pack/Unpack); the engine for it - .NET's for AES and DES,
	/// BouncyCastle's for the others - is made once per thread and key, then reused for every
	/// block.
	/// </summary>
	internal static class TElBlockCipherEngines
	{
		[ThreadStatic]
		private static Dictionary<string, object> FEngines;

		/// <summary>
		/// Packs a key for a schedule array: byte 0 the key length, byte 1 the direction (1 for
		/// encryption), then the key bytes.
		/// </summary>
		internal static byte[] Pack(byte[] Key, bool Encrypt, int Size)
		{
			int Len = (Key != null) ? Key.Length : 0;
			if (Len + 2 > Size)
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			byte[] Result = new byte[Size];
			Result[0] = (byte)Len;
			Result[1] = (byte)(Encrypt ? 1 : 0);
			if (Len > 0)
				Array.Copy(Key, 0, Result, 2, Len);
			return Result;
		}

		internal static void Unpack(byte[] Packed, out byte[] Key, out bool Encrypt)
		{
			Key = new byte[Packed[0]];
			Array.Copy(Packed, 2, Key, 0, Key.Length);
			Encrypt = Packed[1] != 0;
		}

		/// <summary>
		/// The bytes of a primitive array (a schedule of words), as they lie in memory.
		/// </summary>
		internal static byte[] BytesOf(Array Schedule)
		{
			byte[] Result = new byte[Buffer.ByteLength(Schedule)];
			Buffer.BlockCopy(Schedule, 0, Result, 0, Result.Length);
			return Result;
		}

		internal static void Store(byte[] Packed, Array Schedule)
		{
			Array.Clear(Schedule, 0, Schedule.Length);
			Buffer.BlockCopy(Packed, 0, Schedule, 0, Math.Min(Packed.Length, Buffer.ByteLength(Schedule)));
		}

		private static object CreateEngine(string Algorithm, byte[] Key, bool Encrypt)
		{
			switch (Algorithm)
			{
				case "AES":
				case "DES":
				{
					SymmetricAlgorithm Alg;
					if (Algorithm == "AES")
						Alg = new AesManaged();
					else
						Alg = new DESCryptoServiceProvider();
					Alg.Mode = CipherMode.ECB;
					Alg.Padding = PaddingMode.None;
					return Encrypt ? Alg.CreateEncryptor(Key, new byte[Alg.BlockSize / 8]) : Alg.CreateDecryptor(Key, new byte[Alg.BlockSize / 8]);
				}
			}
			IBlockCipher Engine;
			ICipherParameters Params = new KeyParameter(Key);
			switch (Algorithm)
			{
				case "RC2":
					Engine = new RC2Engine();
					Params = new RC2Parameters(Key, Key.Length * 8);
					break;
				case "Blowfish": Engine = new BlowfishEngine(); break;
				case "Twofish": Engine = new TwofishEngine(); break;
				case "Serpent": Engine = new SerpentEngine(); break;
				case "Camellia": Engine = new CamelliaEngine(); break;
				case "IDEA": Engine = new IdeaEngine(); break;
				case "CAST128": Engine = new Cast5Engine(); break;
				case "SEED": Engine = new SeedEngine(); break;
				default: throw new SBSymmetricCrypto.EElSymmetricCryptoError(string.Format(SBSymmetricCrypto.__Global.SUnsupportedAlgorithm, Algorithm));
			}
			Engine.Init(Encrypt, Params);
			return Engine;
		}

		/// <summary>
		/// Runs one block of Algorithm under Key through the cached engine.
		/// </summary>
		internal static void ProcessBlock(string Algorithm, byte[] Key, bool Encrypt, byte[] InBuffer, int InIndex, byte[] OutBuffer, int OutIndex)
		{
			if (FEngines == null)
				FEngines = new Dictionary<string, object>();
			string ID = Algorithm + (Encrypt ? "+" : "-") + BitConverter.ToString(Key);
			object Engine;
			if (!FEngines.TryGetValue(ID, out Engine))
			{
				Engine = CreateEngine(Algorithm, Key, Encrypt);
				FEngines[ID] = Engine;
			}
			ICryptoTransform Transform = Engine as ICryptoTransform;
			if (Transform != null)
				Transform.TransformBlock(InBuffer, InIndex, Transform.InputBlockSize, OutBuffer, OutIndex);
			else
				((IBlockCipher)Engine).ProcessBlock(InBuffer, InIndex, OutBuffer, OutIndex);
		}
	}
}
