using System;
using System.Security.Cryptography;
using System.Text;

namespace SBRandom
{
	/// <summary>
	/// The SBRandom unit: random numbers and bytes from the system's cryptographic generator.
	/// Seeding is accepted for the callers' sake; the system generator gathers its own entropy.
	/// </summary>
	public static partial class __Global
	{
		static readonly TElRandom G_Random = new TElRandom();

		/// <summary>
		/// A uniform random number in [0, Max); 0 when Max is 0.
		/// </summary>
		public static uint SBRndGenerate(uint Max)
		{
			return G_Random.Generate(Max);
		}

		/// <summary>
		/// Fills Count bytes of Buffer from StartIndex with random bytes.
		/// </summary>
		public static void SBRndGenerate(byte[] Buffer, int StartIndex, int Count)
		{
			G_Random.Generate(Buffer, StartIndex, Count);
		}

		/// <summary>
		/// Makes Buffer Count random bytes long.
		/// </summary>
		public static void SBRndGenerate(ref byte[] Buffer, int Count)
		{
			G_Random.Generate(ref Buffer, Count);
		}

		public static void SBRndSeed(byte[] Seed)
		{
			G_Random.Seed(Seed);
		}

		public static void SBRndSeedTime()
		{
			G_Random.Seed(BitConverter.GetBytes(DateTime.UtcNow.Ticks));
		}

		/// <summary>
		/// Length random letters and digits.
		/// </summary>
		public static string SBRndString(int Length)
		{
			const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			StringBuilder SB = new StringBuilder(Length);
			for (int i = 0; i < Length; i++)
				SB.Append(Chars[(int)SBRndGenerate((uint)Chars.Length)]);
			return SB.ToString();
		}
	}
}
