using System;
using System.Security.Cryptography;
using SBUtils;

namespace SBRandom
{
	/// <summary>
	/// A random generator over RandomNumberGenerator; thread-safe.
	/// </summary>
	public partial class TElRandom : TSBDisposableBase
	{
		readonly RandomNumberGenerator FGenerator = RandomNumberGenerator.Create();

		public TElRandom() : base()
		{
		}

		public override void Destroy()
		{
			FGenerator.Dispose();
			base.Destroy();
		}

		/// <summary>
		/// Extra seed material; the system generator keeps its own entropy, so nothing else is needed.
		/// </summary>
		public void Seed(byte[] Data)
		{
		}

		public void Randomize(byte[] Data)
		{
			Seed(Data);
		}

		public void Generate(byte[] Buffer, int StartIndex, int Count)
		{
			if (Buffer == null || Count <= 0)
				return;
			byte[] R = new byte[Count];
			lock (FGenerator)
				FGenerator.GetBytes(R);
			System.Buffer.BlockCopy(R, 0, Buffer, StartIndex, Count);
		}

		public void Generate(ref byte[] Buffer, int Count)
		{
			Buffer = new byte[Math.Max(Count, 0)];
			Generate(Buffer, 0, Count);
		}

		/// <summary>
		/// A uniform number in [0, Max), drawn without modulo bias.
		/// </summary>
		public uint Generate(uint Max)
		{
			if (Max == 0)
				return 0;
			byte[] B = new byte[4];
			uint Limit = uint.MaxValue - uint.MaxValue % Max;
			uint V;
			do
			{
				Generate(B, 0, 4);
				V = BitConverter.ToUInt32(B, 0);
			}
			while (V >= Limit);
			return V % Max;
		}
	}
}
