using System;
using System.IO;
using SBUtils;

namespace SBStreams
{
	/// <summary>
	/// A stream handed on with its ownership: with FreeOnDestroy the stream is closed when this
	/// is destroyed.
	/// </summary>
	public partial class TElDataStream : TSBDisposableBase
	{
		protected Stream FStream;
		protected bool FFreeOnDestroy;

		public TElDataStream(Stream Stream, bool FreeOnDestroy) : base()
		{
			FStream = Stream;
			FFreeOnDestroy = FreeOnDestroy;
		}

		public override void Destroy()
		{
			if (FFreeOnDestroy && FStream != null)
				FStream.Dispose();
			FStream = null;
			base.Destroy();
		}

		public Stream Stream
		{
			get { return FStream; }
		}

		public bool FreeOnDestroy
		{
			get { return FFreeOnDestroy; }
		}
	}
}
