using System;

namespace SBLzmaCommon
{
	/// <summary>The output side of the LZMA encoder: Write takes Size bytes and tells back how many it kept.</summary>
	public class ISeqOutStream
	{
		public Func<byte[], int, int, int> Write;
	}
}
