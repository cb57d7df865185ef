using System;
using System.IO;

namespace SBDataStorageUtils
{
	public static class __Global
	{
		/// <summary>The stream's length, or -1 for a stream that can't tell it.</summary>
		public static long TryGetStreamSize(Stream Stream)
		{
			try
			{
				return Stream.Length;
			}
			catch (NotSupportedException)
			{
				return -1;
			}
		}
	}
}
