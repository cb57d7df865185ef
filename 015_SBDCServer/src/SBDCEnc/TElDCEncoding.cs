using System;
using System.IO;
using SBUtils;

namespace SBDCEnc
{
	/// <summary>
	/// A way of writing a DC node tree to bytes and reading it back.
	/// </summary>
	public abstract class TElDCEncoding : TSBDisposableBase
	{
		/// <summary>
		/// Writes the tree under Root to Stream.
		/// </summary>
		public abstract void Encode(TElDCNode Root, Stream Stream);

		/// <summary>
		/// Reads a tree from Stream into Root; Count bytes are read, or the rest of the stream when
		/// Count is 0.
		/// </summary>
		public abstract void Decode(TElDCNode Root, Stream Stream, int Count);

		public abstract String GetName();

		public abstract String GetDescription();
	}
}
