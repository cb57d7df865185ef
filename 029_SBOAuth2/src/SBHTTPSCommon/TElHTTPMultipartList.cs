using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;

namespace SBHTTPSCommon
{
	/// <summary>
	/// The parts of a multipart request, in sending order; the list frees the parts it holds.
	/// </summary>
	public class TElHTTPMultipartList : TSBDisposableBase
	{
		protected List<TElHTTPMultipartPart> FParts = new List<TElHTTPMultipartPart>();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void Clear()
		{
			while (FParts.Count > 0)
				Delete(FParts.Count - 1);
		}

		public int Add(TElHTTPMultipartPart Part)
		{
			FParts.Add(Part);
			return FParts.Count - 1;
		}

		public void Insert(int Index, TElHTTPMultipartPart Part)
		{
			FParts.Insert(Index, Part);
		}

		/// <summary>
		/// Removes the part and frees it (its stream too when the part says CloseStream).
		/// </summary>
		public void Delete(int Index)
		{
			TElHTTPMultipartPart Part = FParts[Index];
			FParts.RemoveAt(Index);
			Part.Dispose();
		}

		/// <summary>
		/// Adds a part that sends Stream with the given Content-ID and type.
		/// </summary>
		public int AddContentStream(string ContentID, string ContentType, Stream Stream, bool CloseStream)
		{
			TElHTTPMultipartPart Part = new TElHTTPMultipartPart();
			Part.ContentID = ContentID;
			Part.ContentType = ContentType;
			Part.Stream = Stream;
			Part.CloseStream = CloseStream;
			return Add(Part);
		}

		public int Count
		{
			get { return FParts.Count; }
		}

		public TElHTTPMultipartPart this[int Index]
		{
			get { return FParts[Index]; }
		}
	}
}
