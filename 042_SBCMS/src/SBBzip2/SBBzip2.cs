/*
 * Wraps a bz_stream in a context struct and declares an output callback.
 */
using System;
using SBBzip2Types;

namespace SBBzip2
{
	public struct TBzip2Context
	{
		public bz_stream strm;
	}

	public delegate bool TSBBzip2OutputFunc(byte[] Buffer, int StartIndex, int Size, object Param);
}
