using System;
using System.IO;

namespace SBStreams
{
	/// <summary>
	/// The SBStreams unit: stream helpers over System.IO.Stream.
	/// </summary>
	public static partial class __Global
	{
		public static long StreamSize(Stream Stream)
		{
			return Stream.Length;
		}

		public static long StreamPosition(Stream Stream)
		{
			return Stream.Position;
		}

		public static void StreamSetPosition(Stream Stream, long Position)
		{
			Stream.Position = Position;
		}

		public static void SetStreamPosition(Stream Stream, long Position)
		{
			Stream.Position = Position;
		}

		public static void StreamRewind(Stream Stream)
		{
			Stream.Position = 0;
		}

		public static void StreamSkip(Stream Stream, long Count)
		{
			Stream.Seek(Count, SeekOrigin.Current);
		}

		/// <summary>
		/// Empties the stream.
		/// </summary>
		public static void StreamClear(Stream Stream)
		{
			Stream.SetLength(0);
		}

		/// <summary>
		/// Reads up to Count bytes into Buffer at Offset, as many as the stream holds; returns the
		/// number read.
		/// </summary>
		public static int StreamRead(Stream Stream, ref byte[] Buffer, int Offset, int Count)
		{
			int Total = 0;
			while (Total < Count)
			{
				int N = Stream.Read(Buffer, Offset + Total, Count - Total);
				if (N <= 0)
					break;
				Total += N;
			}
			return Total;
		}

		/// <summary>
		/// The whole stream, from its start.
		/// </summary>
		public static byte[] StreamReadAll(Stream Stream)
		{
			Stream.Position = 0;
			byte[] Result = new byte[Stream.Length];
			StreamRead(Stream, ref Result, 0, Result.Length);
			return Result;
		}

		public static void StreamWrite(Stream Stream, byte[] Buffer)
		{
			if (Buffer != null)
				Stream.Write(Buffer, 0, Buffer.Length);
		}

		public static void StreamWrite(Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			if (Buffer != null && Count > 0)
				Stream.Write(Buffer, Offset, Count);
		}

		/// <summary>
		/// Copies Count bytes of Source from its position into Dest (all that remains when Count
		/// is not positive); returns the number copied.
		/// </summary>
		public static long CopyStream(Stream Source, Stream Dest, long Count)
		{
			byte[] Buf = new byte[65536];
			long Total = 0;
			bool All = Count <= 0;
			while (All || Total < Count)
			{
				int N = Source.Read(Buf, 0, All ? Buf.Length : (int)Math.Min(Buf.Length, Count - Total));
				if (N <= 0)
					break;
				Dest.Write(Buf, 0, N);
				Total += N;
			}
			return Total;
		}

		/// <summary>
		/// Copies Count bytes of Source from Offset into Dest; with RestorePosition the source
		/// position is put back afterwards.
		/// </summary>
		public static long CopyStream(Stream Source, Stream Dest, long Offset, long Count, bool RestorePosition)
		{
			long Saved = Source.Position;
			Source.Position = Offset;
			try
			{
				return CopyStream(Source, Dest, Count);
			}
			finally
			{
				if (RestorePosition)
					Source.Position = Saved;
			}
		}
	}
}
